namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Place of an appointment in its recurrence.
    /// </summary>
    public enum BrametraAppointmentType
    {
        Single,
        Occurrence,
        Exception,
        RecurringMaster
    }
}
