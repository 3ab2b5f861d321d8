namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Status of a task (PidLidTaskStatus).
    /// </summary>
    public enum BrametraTaskStatus
    {
        NotStarted = 0,
        InProgress = 1,
        Completed = 2,
        WaitingOnOthers = 3,
        Deferred = 4
    }
}
