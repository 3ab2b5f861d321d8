namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Assignment state of a task (PidLidTaskMode).
    /// </summary>
    public enum BrametraTaskMode
    {
        Normal = 0,
        Request = 1,
        RequestAccepted = 2,
        RequestDeclined = 3,
        Update = 4,
        SelfDelegated = 5
    }
}
