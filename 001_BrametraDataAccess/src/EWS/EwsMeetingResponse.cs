using System;
using System.Linq;
using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.EWS
{
    /// <summary>
    /// Meeting response wrapper; mirrors the request's calendar properties under the response
    /// schema, with the same defaults when a property is absent.
    /// </summary>
    internal class EwsMeetingResponse : EwsMeetingMessage, IBrametraMeetingResponse
    {
        public System.DateTime? Start
        {
            get
            {
                // Null when no start is in the bag, so a response without timing data reads
                // cleanly.
                if (!this.PropertyBag.Contains(BrametraMeetingResponseSchema.Start))
                {
                    return null;
                }

                return (System.DateTime?)this.PropertyBag[BrametraMeetingResponseSchema.Start];
            }
            set
            {
                this.PropertyBag[BrametraMeetingResponseSchema.Start] = value;
            }
        }

        public System.DateTime? End
        {
            get
            {
                if (!this.PropertyBag.Contains(BrametraMeetingResponseSchema.End))
                {
                    return null;
                }

                return (System.DateTime?)this.PropertyBag[BrametraMeetingResponseSchema.End];
            }
            set
            {
                this.PropertyBag[BrametraMeetingResponseSchema.End] = value;
            }
        }

        public bool IsAllDayEvent
        {
            get
            {

                // Absent reads as false; the cast only runs when the key exists.
                return this.PropertyBag.Contains(BrametraMeetingResponseSchema.IsAllDayEvent) && (bool)this.PropertyBag[BrametraMeetingResponseSchema.IsAllDayEvent];
            }
            set
            {
                this.PropertyBag[BrametraMeetingResponseSchema.IsAllDayEvent] = value;
            }
        }

        public BrametraBusyStatus BusyStatus
        {
            get
            {
                // An absent busy status reads as olFree.
                if (this.PropertyBag.Contains(BrametraMeetingResponseSchema.BusyStatus))
                {
                    return (BrametraBusyStatus)this.PropertyBag[BrametraMeetingResponseSchema.BusyStatus];
                }

                return BrametraBusyStatus.olFree;
            }
            set
            {
                this.PropertyBag[BrametraMeetingResponseSchema.BusyStatus] = value;
            }
        }

        public string Location
        {
            get
            {
                if (this.PropertyBag.Contains(BrametraMeetingResponseSchema.Location))
                {
                    return (string)this.PropertyBag[BrametraMeetingResponseSchema.Location];
                }

                return null;
            }
            set
            {
                this.PropertyBag[BrametraMeetingResponseSchema.Location] = value;
            }
        }

        /// <summary>
        /// Recurring and IsRecurring are independent entries and can disagree.
        /// </summary>
        public bool Recurring
        {
            get
            {
                return this.PropertyBag.Contains(BrametraMeetingResponseSchema.Recurring) && (bool)this.PropertyBag[BrametraMeetingResponseSchema.Recurring];
            }
            set
            {
                this.PropertyBag[BrametraMeetingResponseSchema.Recurring] = value;
            }
        }

        public bool IsRecurring
        {
            get
            {
                return this.PropertyBag.Contains(BrametraMeetingResponseSchema.IsRecurring) && (bool)this.PropertyBag[BrametraMeetingResponseSchema.IsRecurring];
            }
            set
            {
                this.PropertyBag[BrametraMeetingResponseSchema.IsRecurring] = value;
            }
        }

        public BrametraTimeZoneDefinition StartTimeZone
        {
            get
            {
                // Null when no start time zone is stored.
                if (this.PropertyBag.Contains(BrametraMeetingResponseSchema.StartTimeZone))
                {
                    return (BrametraTimeZoneDefinition)this.PropertyBag[BrametraMeetingResponseSchema.StartTimeZone];
                }

                return null;
            }
            set
            {
                this.PropertyBag[BrametraMeetingResponseSchema.StartTimeZone] = value;
            }
        }

        public BrametraTimeZoneDefinition EndTimeZone
        {
            get
            {
                if (this.PropertyBag.Contains(BrametraMeetingResponseSchema.EndTimeZone))
                {
                    return (BrametraTimeZoneDefinition)this.PropertyBag[BrametraMeetingResponseSchema.EndTimeZone];
                }

                return null;
            }
            set
            {
                this.PropertyBag[BrametraMeetingResponseSchema.EndTimeZone] = value;
            }
        }

        public EwsMeetingResponse(EwsDataService dataService)
            : base(dataService)
        {
        }

        public EwsMeetingResponse(EwsDataService dataService, Microsoft.Exchange.WebServices.Data.EmailMessage meetingResponse)
            : base(dataService, meetingResponse)
        {
        }
    }
}
