namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Kind of a meeting request (PidLidMeetingType).
    /// </summary>
    public enum BrametraMeetingType
    {
        mtgEmpty = 0,
        mtgRequest = 1,
        mtgFull = 0x10000,
        mtgInfo = 0x20000,
        mtgOutOfDate = 0x80000,
        mtgDelegatorCopy = 0x100000
    }
}
