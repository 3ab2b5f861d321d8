namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Which items of a folder a search returns.
    /// </summary>
    public enum BrametraItemTraversal
    {
        Shallow,
        SoftDeleted,
        Associated
    }
}
