using System;

using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.PST
{
    /// <summary>
    /// Represents an appointment stored in a PST file.
    /// </summary>
    internal class PstAppointment : PstItem, IBrametraAppointment
    {
        #region Properties

        #region Properties which have strongly typed accessors

        /// <summary>
        /// Each getter returns a fixed default when the bag lacks the property: null for reference
        /// and nullable types, false for flags, and a named enum value for enums.
        /// </summary>
        public BrametraTimeZoneDefinition StartTimeZone
        {
            get
            {
                if (PropertyBag.Contains(BrametraAppointmentSchema.StartTimeZone))
                {
                    // The cast throws if the bag holds a different type under this key.
                    return (BrametraTimeZoneDefinition)PropertyBag[BrametraAppointmentSchema.StartTimeZone];
                }
                else
                {
                    return null;
                }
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
                if (PropertyBag.Contains(BrametraAppointmentSchema.EndTimeZone))
                {
                    return (BrametraTimeZoneDefinition)PropertyBag[BrametraAppointmentSchema.EndTimeZone];
                }
                else
                {
                    return null;
                }
            }

            set
            {
                PropertyBag[BrametraAppointmentSchema.EndTimeZone] = value;
            }
        }

        /// <summary>
        /// Start and End are read independently; nothing here checks that End comes after Start.
        /// </summary>
        public DateTime? Start
        {
            get
            {
                if (PropertyBag.Contains(BrametraAppointmentSchema.Start))
                {
                    return (DateTime?)PropertyBag[BrametraAppointmentSchema.Start];
                }
                else
                {
                    return null;
                }
            }

            set
            {
                PropertyBag[BrametraAppointmentSchema.Start] = value;
            }
        }

        public DateTime? End
        {
            get
            {
                if (PropertyBag.Contains(BrametraAppointmentSchema.End))
                {
                    return (DateTime?)PropertyBag[BrametraAppointmentSchema.End];
                }
                else
                {
                    return null;
                }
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
                // The && short-circuits, so a missing property reads as false without touching the
                // indexer.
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
                if (PropertyBag.Contains(BrametraAppointmentSchema.BusyStatus))
                {
                    return (BrametraBusyStatus)PropertyBag[BrametraAppointmentSchema.BusyStatus];
                }
                else
                {
                    // A missing busy status reads as olFree, so an unset appointment looks free
                    // rather than unknown.
                    return BrametraBusyStatus.olFree;
                }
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
                if (PropertyBag.Contains(BrametraAppointmentSchema.Location))
                {
                    return (string)PropertyBag[BrametraAppointmentSchema.Location];
                }
                else
                {
                    return null;
                }
            }

            set
            {
                PropertyBag[BrametraAppointmentSchema.Location] = value;
            }
        }

        /// <summary>
        /// Recurring and IsRecurring use separate schema keys and can disagree; each reads false
        /// when absent.
        /// </summary>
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
                if (PropertyBag.Contains(BrametraAppointmentSchema.TimeZoneDescription))
                {
                    return (string)PropertyBag[BrametraAppointmentSchema.TimeZoneDescription];
                }
                else
                {
                    return null;
                }
            }

            set
            {
                PropertyBag[BrametraAppointmentSchema.TimeZoneDescription] = value;
            }
        }

        /// <summary>
        /// A missing flags value reads as 0, so a missing property cannot be told apart from a
        /// stored 0.
        /// </summary>
        public int AppointmentStateFlags
        {
            get
            {
                if (PropertyBag.Contains(BrametraAppointmentSchema.AppointmentStateFlags))
                {
                    return (int)PropertyBag[BrametraAppointmentSchema.AppointmentStateFlags];
                }
                else
                {
                    return 0;
                }
            }

            set
            {
                PropertyBag[BrametraAppointmentSchema.AppointmentStateFlags] = value;
            }
        }

        /// <summary>
        /// The pattern text, RecurrenceType and AppointmentRecur are separate properties; setting
        /// one does not update the others.
        /// </summary>
        public string RecurrencePattern
        {
            get
            {
                if (PropertyBag.Contains(BrametraAppointmentSchema.RecurrencePattern))
                {
                    return (string)PropertyBag[BrametraAppointmentSchema.RecurrencePattern];
                }
                else
                {
                    return null;
                }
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
                if (PropertyBag.Contains(BrametraAppointmentSchema.RecurrenceType))
                {
                    return (BrametraRecurrenceType)PropertyBag[BrametraAppointmentSchema.RecurrenceType];
                }
                else
                {
                    // A missing recurrence type reads as rectypeNone, even if IsRecurring is true.
                    return BrametraRecurrenceType.rectypeNone;
                }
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
                if (PropertyBag.Contains(BrametraAppointmentSchema.AppointmentRecur))
                {
                    return (BrametraAppointmentRecurrencePattern)PropertyBag[BrametraAppointmentSchema.AppointmentRecur];
                }
                else
                {
                    return null;
                }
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
                if (PropertyBag.Contains(BrametraAppointmentSchema.TimeZoneStruct))
                {
                    return (BrametraTimeZoneStruct)PropertyBag[BrametraAppointmentSchema.TimeZoneStruct];
                }
                else
                {
                    return null;
                }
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
                if (PropertyBag.Contains(BrametraAppointmentSchema.AppointmentType))
                {
                    return (BrametraAppointmentType)PropertyBag[BrametraAppointmentSchema.AppointmentType];
                }
                else
                {
                    // A missing appointment type reads as Single.
                    return BrametraAppointmentType.Single;
                }
            }

            set
            {
                PropertyBag[BrametraAppointmentSchema.AppointmentType] = value;
            }
        }
        #endregion

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="PstAppointment"/> class and binds it to the existing appointment identified by the id.
        /// </summary>
        /// <param name="dataService">The dataService.</param>
        /// <param name="itemId">The item ID.</param>
        public PstAppointment(PstDataService dataService, PstItemId itemId)
            : base(dataService, itemId)
        {
        }
        #endregion
    }
}
