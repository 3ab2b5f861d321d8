namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// How deep a folder search goes.
    /// </summary>
    public enum BrametraFolderTraversal
    {
        Shallow,
        Deep,
        SoftDeleted
    }
}
