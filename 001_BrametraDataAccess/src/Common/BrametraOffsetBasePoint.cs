namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Where the offset of a paged view is counted from.
    /// </summary>
    public enum BrametraOffsetBasePoint
    {
        Beginning,
        End
    }
}
