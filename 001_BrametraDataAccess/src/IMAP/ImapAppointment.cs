using Chilkat;
using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.IMAP
{
    /// <summary>
    /// Calendar item whose fields live in the property bag; an unset field reads as null, false,
    /// zero or the enum default shown in each getter.
    /// </summary>
    internal class ImapAppointment : ImapItem, IBrametraAppointment
    {
        public BrametraTimeZoneDefinition StartTimeZone
        {
            get
            {
                return PropertyBag.Contains(BrametraAppointmentSchema.StartTimeZone) ? (BrametraTimeZoneDefinition)PropertyBag[BrametraAppointmentSchema.StartTimeZone] : (BrametraTimeZoneDefinition)null;
            }
            set
            {
                PropertyBag[BrametraAppointmentSchema.StartTimeZone] = value;
            }
        }

        public BrametraTimeZoneDefinition EndTimeZone
        {
            get
            {
                return PropertyBag.Contains(BrametraAppointmentSchema.EndTimeZone) ? (BrametraTimeZoneDefinition)PropertyBag[BrametraAppointmentSchema.EndTimeZone] : (BrametraTimeZoneDefinition)null;
            }
            set
            {
                PropertyBag[BrametraAppointmentSchema.EndTimeZone] = value;
            }
        }

        public System.DateTime? Start
        {
            get
            {
                return PropertyBag.Contains(BrametraAppointmentSchema.Start) ? (System.DateTime?)PropertyBag[BrametraAppointmentSchema.Start] : new System.DateTime?();
            }
            set
            {
                PropertyBag[BrametraAppointmentSchema.Start] = value;
            }
        }

        public System.DateTime? End
        {
            get
            {
                return PropertyBag.Contains(BrametraAppointmentSchema.End) ? (System.DateTime?)PropertyBag[BrametraAppointmentSchema.End] : new System.DateTime?();
            }
            set
            {
                PropertyBag[BrametraAppointmentSchema.End] = value;
            }
        }

        public bool IsAllDayEvent
        {
            get
            {
                return PropertyBag.Contains(BrametraAppointmentSchema.IsAllDayEvent) && (bool)PropertyBag[BrametraAppointmentSchema.IsAllDayEvent];
            }
            set
            {
                PropertyBag[BrametraAppointmentSchema.IsAllDayEvent] = value;
            }
        }

        public BrametraBusyStatus BusyStatus
        {
            get
            {
                // Unset busy status reads as free.
                return PropertyBag.Contains(BrametraAppointmentSchema.BusyStatus) ? (BrametraBusyStatus)PropertyBag[BrametraAppointmentSchema.BusyStatus] : BrametraBusyStatus.olFree;
            }
            set
            {
                PropertyBag[BrametraAppointmentSchema.BusyStatus] = value;
            }
        }

        public string Location
        {
            get
            {
                return PropertyBag.Contains(BrametraAppointmentSchema.Location) ? (string)PropertyBag[BrametraAppointmentSchema.Location] : (string)null;
            }
            set
            {
                PropertyBag[BrametraAppointmentSchema.Location] = value;
            }
        }

        public bool Recurring
        {
            get
            {
                return PropertyBag.Contains(BrametraAppointmentSchema.Recurring) && (bool)PropertyBag[BrametraAppointmentSchema.Recurring];
            }
            set
            {
                PropertyBag[BrametraAppointmentSchema.Recurring] = value;
            }
        }

        public bool IsRecurring
        {
            get
            {
                return PropertyBag.Contains(BrametraAppointmentSchema.IsRecurring) && (bool)PropertyBag[BrametraAppointmentSchema.IsRecurring];
            }
            set
            {
                PropertyBag[BrametraAppointmentSchema.IsRecurring] = value;
            }
        }

        public string TimeZoneDescription
        {
            get
            {
                return PropertyBag.Contains(BrametraAppointmentSchema.TimeZoneDescription) ? (string)PropertyBag[BrametraAppointmentSchema.TimeZoneDescription] : (string)null;
            }
            set
            {
                PropertyBag[BrametraAppointmentSchema.TimeZoneDescription] = value;
            }
        }
        public int AppointmentStateFlags
        {
            get
            {
                return PropertyBag.Contains(BrametraAppointmentSchema.AppointmentStateFlags) ? (int)PropertyBag[BrametraAppointmentSchema.AppointmentStateFlags] : 0;
            }
            set
            {
                PropertyBag[BrametraAppointmentSchema.AppointmentStateFlags] = value;
            }
        }
        public string RecurrencePattern
        {
            get
            {
                return PropertyBag.Contains(BrametraAppointmentSchema.RecurrencePattern) ? (string)PropertyBag[BrametraAppointmentSchema.RecurrencePattern] : (string)null;
            }
            set
            {
                PropertyBag[BrametraAppointmentSchema.RecurrencePattern] = value;
            }
        }
        public BrametraRecurrenceType RecurrenceType
        {
            get
            {
                return PropertyBag.Contains(BrametraAppointmentSchema.RecurrenceType) ? (BrametraRecurrenceType)PropertyBag[BrametraAppointmentSchema.RecurrenceType] : BrametraRecurrenceType.rectypeNone;
            }
            set
            {
                PropertyBag[BrametraAppointmentSchema.RecurrenceType] = value;
            }
        }
        public BrametraAppointmentRecurrencePattern AppointmentRecur
        {
            get
            {
                return PropertyBag.Contains(BrametraAppointmentSchema.AppointmentRecur) ? (BrametraAppointmentRecurrencePattern)PropertyBag[BrametraAppointmentSchema.AppointmentRecur] : null;
            }
            set
            {
                PropertyBag[BrametraAppointmentSchema.AppointmentRecur] = value;
            }
        }
        public BrametraTimeZoneStruct TimeZoneStruct
        {
            get
            {
                return PropertyBag.Contains(BrametraAppointmentSchema.TimeZoneStruct) ? (BrametraTimeZoneStruct)PropertyBag[BrametraAppointmentSchema.TimeZoneStruct] : null;
            }
            set
            {
                PropertyBag[BrametraAppointmentSchema.TimeZoneStruct] = value;
            }
        }
        public BrametraAppointmentType AppointmentType
        {
            get
            {
                // Unset appointment type reads as a single occurrence.
                return PropertyBag.Contains(BrametraAppointmentSchema.AppointmentType) ? (BrametraAppointmentType)PropertyBag[BrametraAppointmentSchema.AppointmentType] : BrametraAppointmentType.Single;
            }
            set
            {
                PropertyBag[BrametraAppointmentSchema.AppointmentType] = value;
            }
        }
        /// <summary>
        /// Wraps a fetched email; the item class is whatever the base sets.
        /// </summary>
        public ImapAppointment(ImapDataService dataService, Email email)
            : base(dataService, email)
        {
        }
        /// <summary>
        /// New appointment with no source email, marked with the appointment item class.
        /// </summary>
        public ImapAppointment(ImapDataService dataService)
            : base(dataService, (Email)null)
        {
            this.ItemClass = "IPM.Appointment";
        }
    }
}
