#region Namespace


#endregion

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Represents the schema of an appointment. The meeting message schemas share these
    /// definitions.
    /// </summary>
    internal class BrametraAppointmentSchema : BrametraItemSchema
    {
        #region Properties

        /// <summary>
        /// Represents the Start property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Start =
            new BrametraDateTimePropertyDefinition("Start", /* isNullable = */ true);

        /// <summary>
        /// Represents the End property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition End =
            new BrametraDateTimePropertyDefinition("End", /* isNullable = */ true);

        /// <summary>
        /// Represents the StartTimeZone property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition StartTimeZone =
            new BrametraBinaryPropertyDefinition<BrametraTimeZoneDefinition>("StartTimeZone");

        /// <summary>
        /// Represents the EndTimeZone property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition EndTimeZone =
            new BrametraBinaryPropertyDefinition<BrametraTimeZoneDefinition>("EndTimeZone");

        /// <summary>
        /// Represents the IsAllDayEvent property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition IsAllDayEvent =
            new BrametraBoolPropertyDefinition("IsAllDayEvent");

        /// <summary>
        /// Represents the BusyStatus property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition BusyStatus =
            new BrametraGenericPropertyDefinition<BrametraBusyStatus>("BusyStatus");

        /// <summary>
        /// Represents the Location property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Location =
            new BrametraWrappedStringPropertyDefinition("Location");

        /// <summary>
        /// Represents the IsResponseRequested property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition IsResponseRequested =
            new BrametraBoolPropertyDefinition("IsResponseRequested");

        /// <summary>
        /// Represents the Recurring property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Recurring =
            new BrametraBoolPropertyDefinition("Recurring");

        /// <summary>
        /// Represents the IsRecurring property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition IsRecurring =
            new BrametraBoolPropertyDefinition("IsRecurring");

        /// <summary>
        /// Represents the ConflictingMeetingCount property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition ConflictingMeetingCount =
            new BrametraIntPropertyDefinition("ConflictingMeetingCount");

        /// <summary>
        /// Represents the AdjacentMeetingCount property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition AdjacentMeetingCount =
            new BrametraIntPropertyDefinition("AdjacentMeetingCount");

        /// <summary>
        /// Represents the Duration property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Duration =
            new BrametraTimeSpanPropertyDefinition("Duration");

        /// <summary>
        /// Represents the TimeZoneDescription property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition TimeZoneDescription =
            new BrametraWrappedStringPropertyDefinition("TimeZoneDescription");

        /// <summary>
        /// Represents the AppointmentSequenceNumber property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition AppointmentSequenceNumber =
            new BrametraIntPropertyDefinition("AppointmentSequenceNumber");

        /// <summary>
        /// Represents the AppointmentStateFlags property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition AppointmentStateFlags =
            new BrametraIntPropertyDefinition("AppointmentStateFlags");

        /// <summary>
        /// Represents the ConferenceType property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition ConferenceType =
            new BrametraIntPropertyDefinition("ConferenceType");

        /// <summary>
        /// Represents the AllowNewTimeProposal property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition AllowNewTimeProposal =
            new BrametraBoolPropertyDefinition("AllowNewTimeProposal");

        /// <summary>
        /// Represents the IsOnlineMeeting property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition IsOnlineMeeting =
            new BrametraBoolPropertyDefinition("IsOnlineMeeting");

        /// <summary>
        /// Represents the MeetingWorkspaceUrl property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition MeetingWorkspaceUrl =
            new BrametraWrappedStringPropertyDefinition("MeetingWorkspaceUrl");

        /// <summary>
        /// Represents the NetShowUrl property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition NetShowUrl =
            new BrametraWrappedStringPropertyDefinition("NetShowUrl");

        /// <summary>
        /// Represents the AppointmentType property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition AppointmentType =
            new BrametraGenericPropertyDefinition<BrametraAppointmentType>("AppointmentType");

        /// <summary>
        /// Represents the RecurrenceType property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition RecurrenceType =
            new BrametraGenericPropertyDefinition<BrametraRecurrenceType>("RecurrenceType");

        /// <summary>
        /// Represents the RecurrencePattern property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition RecurrencePattern =
            new BrametraWrappedStringPropertyDefinition("RecurrencePattern");

        /// <summary>
        /// Represents the AppointmentRecur property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition AppointmentRecur =
            new BrametraBinaryPropertyDefinition<BrametraAppointmentRecurrencePattern>("AppointmentRecur");

        /// <summary>
        /// Represents the TimeZoneStruct property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition TimeZoneStruct =
            new BrametraBinaryPropertyDefinition<BrametraTimeZoneStruct>("TimeZoneStruct");

        /// <summary>
        /// Represents the ModifiedOccurrences property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition ModifiedOccurrences =
            new BrametraComplexPropertyDefinition<BrametraOccurrenceInfoCollection>("ModifiedOccurrences");

        /// <summary>
        /// Represents the DeletedOccurrences property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition DeletedOccurrences =
            new BrametraComplexPropertyDefinition<BrametraDeletedOccurrenceInfoCollection>("DeletedOccurrences");

        #endregion

        /// <summary>
        /// Represents an instance of the schema, and is used to optimize performance of 
        /// Item.Bind() when used with the property set 
        /// FirstClassProperties.
        /// </summary>
        public static readonly BrametraAppointmentSchema Instance = new BrametraAppointmentSchema();

        /// <summary>
        /// Initializes a new instance of the appointment schema.
        /// </summary>
        internal BrametraAppointmentSchema()
        {
        }

        /// <summary>
        /// Registers the properties.
        /// </summary>
        internal override void RegisterProperties()
        {
            // The base call registers the item properties first.
            base.RegisterProperties();

            RegisterProperty(Start);
            RegisterProperty(End);
            RegisterProperty(StartTimeZone);
            RegisterProperty(EndTimeZone);
            RegisterProperty(IsAllDayEvent);
            RegisterProperty(BusyStatus);
            RegisterProperty(Location);
            RegisterProperty(IsResponseRequested);
            RegisterProperty(Recurring);
            RegisterProperty(IsRecurring);
            RegisterProperty(ConflictingMeetingCount);
            RegisterProperty(AdjacentMeetingCount);
            RegisterProperty(Duration);
            RegisterProperty(TimeZoneDescription);
            RegisterProperty(AppointmentSequenceNumber);
            RegisterProperty(AppointmentStateFlags);
            RegisterProperty(ConferenceType);
            RegisterProperty(AllowNewTimeProposal);
            RegisterProperty(IsOnlineMeeting);
            RegisterProperty(MeetingWorkspaceUrl);
            RegisterProperty(NetShowUrl);
            RegisterProperty(AppointmentType);
            RegisterProperty(RecurrenceType);
            RegisterProperty(RecurrencePattern);
            RegisterProperty(AppointmentRecur);
            RegisterProperty(TimeZoneStruct);
            RegisterProperty(ModifiedOccurrences);
            RegisterProperty(DeletedOccurrences);
        }
    }
}
