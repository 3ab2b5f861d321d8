namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Free/busy status of an appointment (PidLidBusyStatus).
    /// </summary>
    public enum BrametraBusyStatus
    {
        olFree = 0,
        olTentative = 1,
        olBusy = 2,
        olOutOfOffice = 3,
        olWorkingElsewhere = 4
    }
}
