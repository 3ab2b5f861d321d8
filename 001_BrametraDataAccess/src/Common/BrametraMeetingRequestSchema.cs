#region Namespace


#endregion

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Represents the schema of a MeetingRequest.
    /// </summary>
    internal class BrametraMeetingRequestSchema : BrametraMeetingMessageSchema
    {
        #region Properties

        /// <summary>
        /// Represents the MeetingType property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition MeetingType =
            new BrametraGenericPropertyDefinition<BrametraMeetingType>("MeetingType");

        /// <summary>
        /// Represents the IntendedBusyStatus property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition IntendedBusyStatus =
            new BrametraGenericPropertyDefinition<BrametraBusyStatus>("IntendedBusyStatus");

        /// <summary>
        /// Represents the Start property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Start = BrametraAppointmentSchema.Start;

        /// <summary>
        /// Represents the End property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition End = BrametraAppointmentSchema.End;

        /// <summary>
        /// Represents the IsAllDayEvent property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition IsAllDayEvent = BrametraAppointmentSchema.IsAllDayEvent;

        /// <summary>
        /// Represents the BusyStatus property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition BusyStatus = BrametraAppointmentSchema.BusyStatus;

        /// <summary>
        /// Represents the Location property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Location = BrametraAppointmentSchema.Location;

        /// <summary>
        /// Represents the Recurring property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Recurring = BrametraAppointmentSchema.Recurring;

        /// <summary>
        /// Represents the IsRecurring property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition IsRecurring = BrametraAppointmentSchema.IsRecurring;

        /// <summary>
        /// Represents the Duration property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Duration = BrametraAppointmentSchema.Duration;


        /// <summary>
        /// Represents the AppointmentSequenceNumber property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition AppointmentSequenceNumber =
            BrametraAppointmentSchema.AppointmentSequenceNumber;

        /// <summary>
        /// Represents the AppointmentStateFlags property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition AppointmentStateFlags = BrametraAppointmentSchema.AppointmentStateFlags;

        /// <summary>
        /// Represents the StartTimeZone property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition StartTimeZone = BrametraAppointmentSchema.StartTimeZone;

        /// <summary>
        /// Represents the EndTimeZone property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition EndTimeZone = BrametraAppointmentSchema.EndTimeZone;

        /// <summary>
        /// Represents the RecurrenceType property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition RecurrenceType = BrametraAppointmentSchema.RecurrenceType;

        /// <summary>
        /// Represents the TimeZoneDescription property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition TimeZoneDescription = BrametraAppointmentSchema.TimeZoneDescription;

        #endregion

        /// <summary>
        /// Represents an instance of the schema, and is used to optimize performance of 
        /// Item.Bind() when used with the property set 
        /// FirstClassProperties.
        /// </summary>
        public static readonly BrametraMeetingRequestSchema Instance = new BrametraMeetingRequestSchema();

        /// <summary>
        /// Registers the properties.
        /// </summary>
        internal override void RegisterProperties()
        {
            // The base call registers the meeting message properties, including Where, before the
            // request's own ones.
            base.RegisterProperties();

            // MeetingType and IntendedBusyStatus are the only definitions created by this schema.
            // Everything registered after them is the same object as the matching
            // BrametraAppointmentSchema field.
            RegisterProperty(MeetingType);
            RegisterProperty(IntendedBusyStatus);
            // Because these are the appointment schema's own definition objects, a property
            // registered here is the identical instance to the appointment one, not a copy with
            // the same name.
            RegisterProperty(Start);
            RegisterProperty(End);
            RegisterProperty(IsAllDayEvent);
            RegisterProperty(BusyStatus);
            RegisterProperty(Location);
            RegisterProperty(Recurring);
            RegisterProperty(IsRecurring);
            // Duration and AppointmentSequenceNumber are registered for requests but not by
            // BrametraMeetingCancellationSchema. Cancellations, for their part, add Organizer,
            // AppointmentRecur and TimeZoneStruct.
            RegisterProperty(Duration);
            RegisterProperty(AppointmentSequenceNumber);
            RegisterProperty(AppointmentStateFlags);
            RegisterProperty(StartTimeZone);
            RegisterProperty(EndTimeZone);
            RegisterProperty(RecurrenceType);
            RegisterProperty(TimeZoneDescription);
        }
    }
}
