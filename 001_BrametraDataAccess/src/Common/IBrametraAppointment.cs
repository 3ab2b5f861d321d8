using System;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// An appointment or meeting in a calendar.
    /// </summary>
    interface IBrametraAppointment : IBrametraItem
    {
        BrametraTimeZoneDefinition StartTimeZone { get; set; }
        BrametraTimeZoneDefinition EndTimeZone { get; set; }
        /// <summary>
        /// Start and End are nullable, so an appointment can lack either of them.
        /// </summary>
        DateTime? Start { get; set; }
        DateTime? End { get; set; }
        bool IsAllDayEvent { get; set; }
        BrametraBusyStatus BusyStatus { get; set; }
        string Location { get; set; }
        bool Recurring { get; set; }
        bool IsRecurring { get; set; }
        string TimeZoneDescription { get; set; }
        int AppointmentStateFlags { get; set; }
        string RecurrencePattern { get; set; }
        BrametraRecurrenceType RecurrenceType { get; set; }
        BrametraAppointmentRecurrencePattern AppointmentRecur { get; set; }
        /// <summary>
        /// The raw PidLidTimeZoneStruct blob, carried unchanged next to the StartTimeZone and
        /// EndTimeZone definitions.
        /// </summary>
        BrametraTimeZoneStruct TimeZoneStruct { get; set; }
        BrametraAppointmentType AppointmentType { get; set; }
    }
}
