#region Namespace


#endregion

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Represents the schema of a MeetingCancellation.
    /// </summary>
    internal class BrametraMeetingCancellationSchema : BrametraMeetingMessageSchema
    {
        #region Properties

        // Since this schema is a subset of the Appointment we want to avoid
        // creating the same property definitions. To avoid having to deal with
        // converting MeetingCancellation <-> Appointment Properties we use the
        // same in the Appointment schema as this allows easier compatibility with
        // native classes mostly assuming an Appointment getting passed in
        public static readonly BrametraPropertyDefinition Start = BrametraAppointmentSchema.Start;
        /// <summary>
        /// C# runs static initializers in textual order, so these fields are assigned before
        /// Instance is constructed. Moving one below Instance would leave it null during that
        /// construction.
        /// </summary>
        public static readonly BrametraPropertyDefinition End = BrametraAppointmentSchema.End;
        public static readonly BrametraPropertyDefinition Location = BrametraAppointmentSchema.Location;
        public static readonly BrametraPropertyDefinition Recurring = BrametraAppointmentSchema.Recurring;
        public static readonly BrametraPropertyDefinition IsRecurring = BrametraAppointmentSchema.IsRecurring;
        public static readonly BrametraPropertyDefinition AppointmentStateFlags = BrametraAppointmentSchema.AppointmentStateFlags;
        public static readonly BrametraPropertyDefinition StartTimeZone = BrametraAppointmentSchema.StartTimeZone;
        public static readonly BrametraPropertyDefinition EndTimeZone = BrametraAppointmentSchema.EndTimeZone;
        public static readonly BrametraPropertyDefinition IsAllDayEvent = BrametraAppointmentSchema.IsAllDayEvent;
        public static readonly BrametraPropertyDefinition BusyStatus = BrametraAppointmentSchema.BusyStatus;
        /// <summary>
        /// Organizer is the one definition in this list that is created here rather than taken from
        /// BrametraAppointmentSchema. It is therefore a separate object, a contained
        /// BrametraEmailAddress named "Organizer".
        /// </summary>
        public static readonly BrametraPropertyDefinition Organizer = new BrametraContainedPropertyDefinition<BrametraEmailAddress>("Organizer");
        public static readonly BrametraPropertyDefinition RecurrenceType = BrametraAppointmentSchema.RecurrenceType;
        public static readonly BrametraPropertyDefinition TimeZoneDescription = BrametraAppointmentSchema.TimeZoneDescription;
        /// <summary>
        /// AppointmentRecur and TimeZoneStruct are shared with the appointment schema here, but
        /// BrametraMeetingRequestSchema does not define or register them.
        /// </summary>
        public static readonly BrametraPropertyDefinition AppointmentRecur = BrametraAppointmentSchema.AppointmentRecur;
        public static readonly BrametraPropertyDefinition TimeZoneStruct = BrametraAppointmentSchema.TimeZoneStruct;
        #endregion

        /// <summary>
        /// Represents an instance of the schema, and is used to optimize performance of 
        /// Item.Bind() when used with the property set 
        /// FirstClassProperties.
        /// </summary>
        public static readonly BrametraMeetingCancellationSchema Instance = new BrametraMeetingCancellationSchema();

        /// <summary>
        /// Registers the properties.
        /// </summary>
        internal override void RegisterProperties()
        {
            // The base call registers the meeting message properties, including Where, before the
            // appointment ones.
            base.RegisterProperties();

            RegisterProperty(Start);
            RegisterProperty(End);
            RegisterProperty(Location);
            RegisterProperty(Recurring);
            RegisterProperty(IsRecurring);
            RegisterProperty(AppointmentStateFlags);
            RegisterProperty(StartTimeZone);
            RegisterProperty(EndTimeZone);
            RegisterProperty(IsAllDayEvent);
            RegisterProperty(BusyStatus);
            // This registers the schema's own Organizer definition, not a shared appointment one.
            RegisterProperty(Organizer);
            RegisterProperty(RecurrenceType);
            RegisterProperty(TimeZoneDescription);
            RegisterProperty(AppointmentRecur);
            RegisterProperty(TimeZoneStruct);
        }
    }
}
