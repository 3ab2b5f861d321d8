using System;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// A response to a meeting request.
    /// </summary>
    interface IBrametraMeetingResponse : IBrametraMeetingMessage
    {
        /// <summary>
        /// The same times, zones and flags as a request, but with no intended busy status and no
        /// meeting type.
        /// </summary>
        BrametraBusyStatus BusyStatus { get; set; }
        DateTime? Start { get; set; }
        DateTime? End { get; set; }
        BrametraTimeZoneDefinition StartTimeZone { get; set; }
        BrametraTimeZoneDefinition EndTimeZone { get; set; }
        bool IsAllDayEvent { get; set; }
        bool IsRecurring { get; set; }
        bool Recurring { get; set; }
        string Location { get; set; }
    }
}
