using System;
using System.Linq;
using Brametra.DataAccess.Common;


namespace Brametra.DataAccess.EWS
{
    /// <summary>
    /// Meeting request wrapper; every getter falls back to a default when its property is absent
    /// from the bag, so an unloaded item reads as empty rather than failing.
    /// </summary>
    internal class EwsMeetingRequest : EwsMeetingMessage, IBrametraMeetingRequest
    {
        public BrametraMeetingType MeetingType
        {
            get
            {
                // An absent meeting type reads as mtgEmpty, not as an error.
                if (!this.PropertyBag.Contains(BrametraMeetingRequestSchema.MeetingType))
                {
                    return BrametraMeetingType.mtgEmpty;
                }

                return (BrametraMeetingType)this.PropertyBag[BrametraMeetingRequestSchema.MeetingType];
            }
            set
            {
                this.PropertyBag[BrametraMeetingRequestSchema.MeetingType] = value;
            }
        }

        public BrametraBusyStatus IntendedBusyStatus
        {
            get
            {
                // An absent intended busy status reads as olFree, the same default BusyStatus
                // uses.
                if (!this.PropertyBag.Contains(BrametraMeetingRequestSchema.IntendedBusyStatus))
                {
                    return BrametraBusyStatus.olFree;
                }

                return (BrametraBusyStatus)this.PropertyBag[BrametraMeetingRequestSchema.IntendedBusyStatus];
            }
            set
            {
                this.PropertyBag[BrametraMeetingRequestSchema.IntendedBusyStatus] = value;
            }
        }

        public System.DateTime? Start
        {
            get
            {
                // Null means the start was never loaded or set; setting null stores a null entry,
                // which Contains may still report as present.
                if (!this.PropertyBag.Contains(BrametraMeetingRequestSchema.Start))
                {
                    return null;
                }
                
                return (System.DateTime?)this.PropertyBag[BrametraMeetingRequestSchema.Start];
            }
            set
            { 
                this.PropertyBag[BrametraMeetingRequestSchema.Start] = value;
            }
        }

        public System.DateTime? End
        {
            get
            {
                if (!this.PropertyBag.Contains(BrametraMeetingRequestSchema.End))
                {
                    return null;
                }
                
                return (System.DateTime?)this.PropertyBag[BrametraMeetingRequestSchema.End];
            }
            set
            {
                this.PropertyBag[BrametraMeetingRequestSchema.End] = value;
            }
        }

        public bool IsAllDayEvent
        {
            get
            {
                
                // Absent reads as false; the short-circuit keeps the cast from running on a
                // missing key.
                return this.PropertyBag.Contains(BrametraMeetingRequestSchema.IsAllDayEvent) && (bool)this.PropertyBag[BrametraMeetingRequestSchema.IsAllDayEvent];
            }
            set
            {
                this.PropertyBag[BrametraMeetingRequestSchema.IsAllDayEvent] = value;
            }
        }

        public BrametraBusyStatus BusyStatus
        {
            get
            {
                if (this.PropertyBag.Contains(BrametraMeetingRequestSchema.BusyStatus))
                {
                    return (BrametraBusyStatus)this.PropertyBag[BrametraMeetingRequestSchema.BusyStatus];
                }

                return BrametraBusyStatus.olFree;
            }
            set
            {
                this.PropertyBag[BrametraMeetingRequestSchema.BusyStatus] = value;
            }
        }

        public string Location
        {
            get
            {
                if (this.PropertyBag.Contains(BrametraMeetingRequestSchema.Location))
                {
                    return (string)this.PropertyBag[BrametraMeetingRequestSchema.Location];
                }

                return null;
            }
            set
            {
                this.PropertyBag[BrametraMeetingRequestSchema.Location] = value;
            }
        }

        /// <summary>
        /// Recurring and IsRecurring are separate bag entries and are never kept in step by this
        /// class.
        /// </summary>
        public bool Recurring
        {
            get
            {
                return this.PropertyBag.Contains(BrametraMeetingRequestSchema.Recurring) && (bool)this.PropertyBag[BrametraMeetingRequestSchema.Recurring];
            }
            set
            {
                this.PropertyBag[BrametraMeetingRequestSchema.Recurring] = value;
            }
        }

        public bool IsRecurring
        {
            get
            {
                return this.PropertyBag.Contains(BrametraMeetingRequestSchema.IsRecurring) && (bool)this.PropertyBag[BrametraMeetingRequestSchema.IsRecurring];
            }
            set
            {
                this.PropertyBag[BrametraMeetingRequestSchema.IsRecurring] = value;
            }
        }

        public BrametraTimeZoneDefinition StartTimeZone
        {
            get
            {
                // Null when no start time zone is stored; callers must handle a missing zone.
                if (this.PropertyBag.Contains(BrametraMeetingRequestSchema.StartTimeZone))
                {
                    return (BrametraTimeZoneDefinition)this.PropertyBag[BrametraMeetingRequestSchema.StartTimeZone];
                }

                return null;
            }
            set
            {
                this.PropertyBag[BrametraMeetingRequestSchema.StartTimeZone] = value;
            }
        }

        public BrametraTimeZoneDefinition EndTimeZone
        {
            get
            {
                if (this.PropertyBag.Contains(BrametraMeetingRequestSchema.EndTimeZone))
                {
                    return (BrametraTimeZoneDefinition)this.PropertyBag[BrametraMeetingRequestSchema.EndTimeZone];
                }

                return null;
            }
            set
            {
                this.PropertyBag[BrametraMeetingRequestSchema.EndTimeZone] = value;
            }
        }

        /// <summary>
        /// New requests get the meeting-request item class up front; the wrapping constructor keeps
        /// whatever class the server item carries.
        /// </summary>
        public EwsMeetingRequest(EwsDataService dataService)
            : base(dataService)
        {
            this.ItemClass = "IPM.Schedule.Meeting.Request";
        }

        /// <summary>
        /// Takes the typed MeetingRequest, while the other meeting wrappers accept a plain
        /// EmailMessage.
        /// </summary>
        public EwsMeetingRequest(EwsDataService dataService, Microsoft.Exchange.WebServices.Data.MeetingRequest meetingRequest)
            : base(dataService, meetingRequest)
        {
        }
    }
}
