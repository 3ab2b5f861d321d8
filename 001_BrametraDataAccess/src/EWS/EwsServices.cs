using System;
using System.Linq;

namespace Brametra.DataAccess.EWS
{
    /// <summary>
    /// Appointment view over the inherited PropertyBag: a getter returns a fallback (null, false,
    /// 0, olFree, rectypeNone or Single) when its key is absent, and a setter always stores its
    /// value, null included, so a later Contains check sees the key as present.
    /// </summary>
    internal class EwsAppointment : EwsItem, Common.IBrametraAppointment, Common.IBrametraCalendarItem, Common.IBrametraItem
    {
        #region Appointment properties

        /// <summary>
        /// Gets or sets a Time Zone Definition that describes the time zone of the appointment start time.
        /// </summary>
        public Common.BrametraTimeZoneDefinition StartTimeZone
        {
            get
            {
                if (PropertyBag.Contains(Common.BrametraAppointmentSchema.StartTimeZone))
                {
                    return (Common.BrametraTimeZoneDefinition)PropertyBag[Common.BrametraAppointmentSchema.StartTimeZone];
                }
                return null;
            }
            set
            {
                PropertyBag[Common.BrametraAppointmentSchema.StartTimeZone] = value;
            }
        }

        /// <summary>
        /// Gets or sets a Time Zone Definition that describes the time zone of the appointment end time.
        /// </summary>
        public Common.BrametraTimeZoneDefinition EndTimeZone
        {
            get
            {
                if (PropertyBag.Contains(Common.BrametraAppointmentSchema.EndTimeZone))
                {
                    return (Common.BrametraTimeZoneDefinition)PropertyBag[Common.BrametraAppointmentSchema.EndTimeZone];
                }
                return null;
            }
            set
            {
                PropertyBag[Common.BrametraAppointmentSchema.EndTimeZone] = value;
            }
        }

        /// <summary>
        /// Gets or sets the time at which the appointment starts.
        /// </summary>
        public DateTime? Start
        {
            get
            {
                if (PropertyBag.Contains(Common.BrametraAppointmentSchema.Start))
                {
                    // Casting to DateTime? lets a stored null come back as null, the same as an
                    // absent key.
                    return (DateTime?)PropertyBag[Common.BrametraAppointmentSchema.Start];
                }
                return null;
            }
            set
            {
                PropertyBag[Common.BrametraAppointmentSchema.Start] = value;
            }
        }

        /// <summary>
        /// Gets or sets the time at which the appointment ends.
        /// </summary>
        public DateTime? End
        {
            get
            {
                if (PropertyBag.Contains(Common.BrametraAppointmentSchema.End))
                {
                    return (DateTime?)PropertyBag[Common.BrametraAppointmentSchema.End];
                }
                return null;
            }
            set
            {
                PropertyBag[Common.BrametraAppointmentSchema.End] = value;
            }
        }

        /// <summary>
        /// Specifies whether the appointment is an All day Event. A value of true indicates that the appointment is an All day Event.
        /// </summary>
        public bool IsAllDayEvent
        {
            get
            {
                // The && short-circuit means a missing key reads as false without the bag being
                // indexed. A key that is present but holds null would make the unboxing cast
                // throw.
                return PropertyBag.Contains(Common.BrametraAppointmentSchema.IsAllDayEvent)
                    && (bool)PropertyBag[Common.BrametraAppointmentSchema.IsAllDayEvent];
            }
            set
            {
                PropertyBag[Common.BrametraAppointmentSchema.IsAllDayEvent] = value;
            }
        }
        
        /// <summary>
        /// Indicates how the user should be displayed in a calendar view of other users.
        /// </summary>
        public Common.BrametraBusyStatus BusyStatus
        {
            get
            {
                if (PropertyBag.Contains(Common.BrametraAppointmentSchema.BusyStatus))
                {
                    return (Common.BrametraBusyStatus)PropertyBag[Common.BrametraAppointmentSchema.BusyStatus];
                }
                // olFree is returned when no busy status has been stored, so a missing value
                // cannot be told apart from an explicit Free.
                return Common.BrametraBusyStatus.olFree;
            }
            set
            {
                PropertyBag[Common.BrametraAppointmentSchema.BusyStatus] = value;
            }
        }

        /// <summary>
        /// Gets or sets the location associated with the appointment.
        /// </summary>
        public string Location
        {
            get
            {
                if (PropertyBag.Contains(Common.BrametraAppointmentSchema.Location))
                {
                    return (string)PropertyBag[Common.BrametraAppointmentSchema.Location];
                }
                return null;
            }
            set
            {
                PropertyBag[Common.BrametraAppointmentSchema.Location] = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the item is a recurring item.
        /// </summary>
        public bool Recurring
        {
            get
            {
                // An absent key reads as false. Recurring and IsRecurring are stored under
                // separate schema keys, and setting one does not change the other.
                return PropertyBag.Contains(Common.BrametraAppointmentSchema.Recurring) && (bool)PropertyBag[Common.BrametraAppointmentSchema.Recurring];
            }
            set
            {
                PropertyBag[Common.BrametraAppointmentSchema.Recurring] = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the item is recurring.
        /// </summary>
        public bool IsRecurring
        {
            get
            {
                return PropertyBag.Contains(Common.BrametraAppointmentSchema.IsRecurring) && (bool)PropertyBag[Common.BrametraAppointmentSchema.IsRecurring];
            }
            set
            {
                PropertyBag[Common.BrametraAppointmentSchema.IsRecurring] = value;
            }
        }

        /// <summary>
        /// Gets or sets the appointment time zone description.
        /// </summary>
        public string TimeZoneDescription
        {
            get
            {
                if (PropertyBag.Contains(Common.BrametraAppointmentSchema.TimeZoneDescription))
                {
                    return (string)PropertyBag[Common.BrametraAppointmentSchema.TimeZoneDescription];
                }
                return null;
            }
            set
            {
                PropertyBag[Common.BrametraAppointmentSchema.TimeZoneDescription] = value;
            }
        }

        /// <summary>
        /// Gets or sets the state flags of the appointment.
        /// </summary>
        public int AppointmentStateFlags
        {
            get
            {
                if (PropertyBag.Contains(Common.BrametraAppointmentSchema.AppointmentStateFlags))
                {
                    // A stored null would make this unboxing cast throw, since int is not
                    // nullable; an absent key gives 0.
                    return (int)PropertyBag[Common.BrametraAppointmentSchema.AppointmentStateFlags];
                }
                return 0;
            }
            set
            {
                PropertyBag[Common.BrametraAppointmentSchema.AppointmentStateFlags] = value;
            }
        }

        /// <summary>
        /// Gets or sets a value that contains a recurrence pattern string.
        /// </summary>
        public string RecurrencePattern
        {
            get
            {
                if (PropertyBag.Contains(Common.BrametraAppointmentSchema.RecurrencePattern))
                {
                    return (string)PropertyBag[Common.BrametraAppointmentSchema.RecurrencePattern];
                }
                return null;
            }
            set
            {
                PropertyBag[Common.BrametraAppointmentSchema.RecurrencePattern] = value;
            }
        }

        /// <summary>
        /// Gets the appointment recurrence type.
        /// </summary>
        public Common.BrametraRecurrenceType RecurrenceType
        {
            get
            {
                if (PropertyBag.Contains(Common.BrametraAppointmentSchema.RecurrenceType))
                {
                    return (Common.BrametraRecurrenceType)PropertyBag[Common.BrametraAppointmentSchema.RecurrenceType];
                }
                // rectypeNone is returned when the key is absent; this fallback does not depend on
                // the Recurring or IsRecurring flags.
                return Common.BrametraRecurrenceType.rectypeNone;
            }
            set
            {
                PropertyBag[Common.BrametraAppointmentSchema.RecurrenceType] = value;
            }
        }

        /// <summary>
        /// Gets an AppointmentRecurrencePattern that specifies the recurrence of the appointment.
        /// </summary>
        public Common.BrametraAppointmentRecurrencePattern AppointmentRecur
        {
            get
            {
                if (PropertyBag.Contains(Common.BrametraAppointmentSchema.AppointmentRecur))
                {
                    return (Common.BrametraAppointmentRecurrencePattern)PropertyBag[Common.BrametraAppointmentSchema.AppointmentRecur];
                }
                return null;
            }
            set
            {
                PropertyBag[Common.BrametraAppointmentSchema.AppointmentRecur] = value;
            }
        }

        /// <summary>
        /// Gets or sets the time zone structure.
        /// </summary>
        public Common.BrametraTimeZoneStruct TimeZoneStruct
        {
            get
            {
                if (PropertyBag.Contains(Common.BrametraAppointmentSchema.TimeZoneStruct))
                {
                    return (Common.BrametraTimeZoneStruct)PropertyBag[Common.BrametraAppointmentSchema.TimeZoneStruct];
                }
                return null;
            }
            set
            {
                PropertyBag[Common.BrametraAppointmentSchema.TimeZoneStruct] = value;
            }
        }

        /// <summary>
        /// Gets or sets the type of the appointment
        /// </summary>
        public Common.BrametraAppointmentType AppointmentType
        {
            get
            {
                if (PropertyBag.Contains(Common.BrametraAppointmentSchema.AppointmentType))
                {
                    return (Common.BrametraAppointmentType)PropertyBag[Common.BrametraAppointmentSchema.AppointmentType];
                }
                // Single is the fallback when the key is absent, whatever the recurrence
                // properties hold.
                return Common.BrametraAppointmentType.Single;
            }
            set
            {
                PropertyBag[Common.BrametraAppointmentSchema.AppointmentType] = value;
            }
        }

        /// <summary>
        /// Gets a collection of modified occurrences.
        /// </summary>
        public Common.BrametraOccurrenceInfoCollection ModifiedOccurrences
        {
            get
            {
                // The getter creates and stores an empty collection on first read, so callers
                // never receive null and can add to the result directly. The side effect is that
                // merely reading this property makes Contains(ModifiedOccurrences) true.
                if (!PropertyBag.Contains(Common.BrametraAppointmentSchema.ModifiedOccurrences))
                {
                    PropertyBag[Common.BrametraAppointmentSchema.ModifiedOccurrences] = new Common.BrametraOccurrenceInfoCollection();
                }
                return (Common.BrametraOccurrenceInfoCollection)PropertyBag[Common.BrametraAppointmentSchema.ModifiedOccurrences];
            }
        }

        /// <summary>
        /// Gets the deleted occurrences.
        /// </summary>
        public Common.BrametraDeletedOccurrenceInfoCollection DeletedOccurrences
        {
            get
            {
                // The same lazy creation as ModifiedOccurrences: the first read stores an empty
                // collection, so callers never get null and later reads return that same instance.
                if (!PropertyBag.Contains(Common.BrametraAppointmentSchema.DeletedOccurrences))
                {
                    PropertyBag[Common.BrametraAppointmentSchema.DeletedOccurrences] = new Common.BrametraDeletedOccurrenceInfoCollection();
                }
                return (Common.BrametraDeletedOccurrenceInfoCollection)PropertyBag[Common.BrametraAppointmentSchema.DeletedOccurrences];
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Create a new Appointment
        /// </summary>
        public EwsAppointment(EwsDataService dataService) : base(dataService)
        {

        }

        /// <summary>
        /// Retrieve an Appointment
        /// </summary>
        public EwsAppointment(EwsDataService dataService, Microsoft.Exchange.WebServices.Data.Appointment appointment)
            : base(dataService, appointment)
        {
            // This loop runs after the base constructor, so the two entries it writes replace any
            // AppointmentRecur or TimeZoneStruct the base may already have put in the bag. If the
            // same property turns up twice, the last one wins.
            foreach (var extendedProperty in appointment.ExtendedProperties)
            {
                var pd = extendedProperty.PropertyDefinition;
                // An extended property is taken only when it belongs to the appointment property
                // set, matched either by its set GUID or by the library's Appointment default set,
                // because the same property may be described either way. Properties named by
                // string instead of numeric id have no Id and are skipped.
                if (((pd.PropertySetId == PropertySets.PSETID_Appointment) || (pd.PropertySet == Microsoft.Exchange.WebServices.Data.DefaultExtendedPropertySet.Appointment)) && pd.Id.HasValue)
                {
                    // The id is cast to uint so the cases can be written as the hex property ids;
                    // only the two ids below are read, and every other appointment property is
                    // ignored.
                    switch ((uint)pd.Id.Value)
                    {
                        case 0x8216: // PidLidAppointmentRecur
                            // The raw byte[] is handed to the pattern type to parse. If the
                            // property value is not a byte array, the cast throws and construction
                            // of the appointment fails.
                            PropertyBag[Common.BrametraAppointmentSchema.AppointmentRecur] = new Common.BrametraAppointmentRecurrencePattern((byte[])extendedProperty.Value);
                            break;

                        case 0x8233: // PidLidTimeZoneStruct
                            // The raw byte[] is handed to the time zone type to parse; as with the
                            // recurrence blob, a non-byte[] value makes the cast throw.
                            PropertyBag[Common.BrametraAppointmentSchema.TimeZoneStruct] = new Common.BrametraTimeZoneStruct((byte[])extendedProperty.Value);
                            break;

                        default:
                            break;
                    }
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Wraps the server's attachment identifier string, so that ToString gives back exactly the id
    /// it was built with.
    /// </summary>
    internal class EwsAttachmentId : Common.BrametraAttachmentId
    {
        public string Id { get; private set; }

        /// <summary>
        /// The id is stored as given, null included, and the private setter keeps it from changing
        /// afterwards.
        /// </summary>
        public EwsAttachmentId(string id)
        {
            this.Id = id;
        }

        public override string ToString()
        {
            return Id;
        }
    }
}
