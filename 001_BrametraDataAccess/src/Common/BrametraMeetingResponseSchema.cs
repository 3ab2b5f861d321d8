#region Namespace


#endregion

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Represents the schema of a meeting response.
    /// </summary>
    internal class BrametraMeetingResponseSchema : BrametraMeetingMessageSchema
    {
        #region Properties

        /// <summary>
        /// Represents the Start property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Start =
            BrametraAppointmentSchema.Start;

        /// <summary>
        /// Represents the End property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition End =
            BrametraAppointmentSchema.End;

        /// <summary>
        /// Represents the StartTimeZone property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition StartTimeZone =
            BrametraAppointmentSchema.StartTimeZone;

        /// <summary>
        /// Represents the EndTimeZone property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition EndTimeZone =
            BrametraAppointmentSchema.EndTimeZone;

        /// <summary>
        /// Represents the IsAllDayEvent property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition IsAllDayEvent =
            BrametraAppointmentSchema.IsAllDayEvent;

        /// <summary>
        /// Represents the IsRecurring property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition IsRecurring =
            BrametraAppointmentSchema.IsRecurring;

        /// <summary>
        /// Represents the Recurring property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Recurring =
            BrametraAppointmentSchema.Recurring;

        /// <summary>
        /// Represents the Location property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Location =
            BrametraAppointmentSchema.Location;

        /// <summary>
        /// Represents the BusyStatus property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition BusyStatus =
            BrametraAppointmentSchema.BusyStatus;

        /// <summary>
        /// Represents the ProposedStart property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition ProposedStart =
            new BrametraDateTimePropertyDefinition("ProposedStart", /* isNullable = */ true);

        /// <summary>
        /// Represents the ProposedEnd property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition ProposedEnd =
            new BrametraDateTimePropertyDefinition("ProposedEnd", /* isNullable = */ true);

        #endregion

        /// <summary>
        /// Represents an instance of the schema, and is used to optimize performance of 
        /// Item.Bind() when used with the property set 
        /// FirstClassProperties.
        /// </summary>
        public static readonly BrametraMeetingResponseSchema Instance = new BrametraMeetingResponseSchema();

        /// <summary>
        /// Registers the properties.
        /// </summary>
        internal override void RegisterProperties()
        {
            // The base call registers the meeting message properties, including Where, first.
            base.RegisterProperties();

            RegisterProperty(Start);
            RegisterProperty(End);
            RegisterProperty(StartTimeZone);
            RegisterProperty(EndTimeZone);
            RegisterProperty(IsAllDayEvent);
            RegisterProperty(IsRecurring);
            RegisterProperty(Recurring);
            RegisterProperty(Location);
            RegisterProperty(BusyStatus);
            RegisterProperty(ProposedStart);
            RegisterProperty(ProposedEnd);
        }
    }
}
