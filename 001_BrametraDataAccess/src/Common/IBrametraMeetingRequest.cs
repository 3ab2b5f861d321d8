using System;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// A meeting request; it carries the meeting's own times and status.
    /// </summary>
    interface IBrametraMeetingRequest : IBrametraMeetingMessage
    {
        BrametraBusyStatus BusyStatus { get; set; }
        BrametraBusyStatus IntendedBusyStatus { get; set; }
        /// <summary>
        /// Nullable, so an unset time reads as null. Each end of the meeting carries its own time
        /// zone definition.
        /// </summary>
        DateTime? Start { get; set; }
        DateTime? End { get; set; }
        BrametraTimeZoneDefinition StartTimeZone { get; set; }
        BrametraTimeZoneDefinition EndTimeZone { get; set; }
        bool IsAllDayEvent { get; set; }
        /// <summary>
        /// IsRecurring and Recurring are separate members; nothing here keeps them equal.
        /// </summary>
        bool IsRecurring { get; set; }
        bool Recurring { get; set; }
        string Location { get; set; }
        BrametraMeetingType MeetingType { get; set; }
    }
}
