namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Follow-up flag of an item (PidTagFlagStatus).
    /// </summary>
    public enum BrametraFlagStatus
    {
        NotFlagged = 0,
        Complete = 1,
        Flagged = 2
    }
}
