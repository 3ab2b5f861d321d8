namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Recurrence of an appointment (PidLidRecurrenceType).
    /// </summary>
    public enum BrametraRecurrenceType
    {
        rectypeNone = 0,
        rectypeDaily = 1,
        rectypeWeekly = 2,
        rectypeMonthly = 3,
        rectypeYearly = 4
    }
}
