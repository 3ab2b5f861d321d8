#region Namespace


#endregion

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Represents the schema of a task.
    /// </summary>
    internal class BrametraTaskSchema : BrametraItemSchema
    {
        #region Properties

        /// <summary>
        /// Represents the ActualWork property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition ActualWork =
            new BrametraIntPropertyDefinition("ActualWork", /* isNullable = */ true);

        /// <summary>
        /// Represents the BillingInformation property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition BillingInformation =
            new BrametraWrappedStringPropertyDefinition("BillingInformation");

        /// <summary>
        /// Represents the ChangeCount property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition ChangeCount =
            new BrametraIntPropertyDefinition("ChangeCount");

        /// <summary>
        /// Represents the Companies property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Companies =
            new BrametraComplexPropertyDefinition<BrametraStringList>("Companies");

        /// <summary>
        /// Represents the IsRecurring property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition IsRecurring =
            new BrametraBoolPropertyDefinition("IsRecurring");

        /// <summary>
        /// Represents the IsTeamTask property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition IsTeamTask =
            new BrametraBoolPropertyDefinition("IsTeamTask", /* isNullable = */ true);

        /// <summary>
        /// Represents the Mileage property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Mileage =
            new BrametraWrappedStringPropertyDefinition("Mileage");

        /// <summary>
        /// Represents the Owner property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Owner =
            new BrametraWrappedStringPropertyDefinition("Owner");

        /// <summary>
        /// Represents the TaskMode property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition TaskMode =
            new BrametraGenericPropertyDefinition<BrametraTaskMode>("TaskMode", /* isNullable = */ true);

        /// <summary>
        /// Represents the TotalWork property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition TotalWork =
            new BrametraIntPropertyDefinition("TotalWork", /* isNullable = */ true);

        /// <summary>
        /// Represents the TaskRecurrence property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition TaskRecurrence =
            new BrametraBinaryPropertyDefinition<BrametraRecurrencePattern>("TaskRecurrence");

        #endregion

        /// <summary>
        /// Represents an instance of the schema, and is used to optimize performance of 
        /// Item.Bind() when used with the property set 
        /// FirstClassProperties.
        /// </summary>
        public static readonly BrametraTaskSchema Instance = new BrametraTaskSchema();

        /// <summary>
        /// Initializes a new instance of the schema.
        /// </summary>
        internal BrametraTaskSchema()
        {
        }

        /// <summary>
        /// Registers the properties.
        /// </summary>
        internal override void RegisterProperties()
        {
            // The base call registers the item properties first.
            base.RegisterProperties();

            RegisterProperty(ActualWork);
            RegisterProperty(BillingInformation);
            RegisterProperty(ChangeCount);
            RegisterProperty(Companies);
            RegisterProperty(IsRecurring);
            RegisterProperty(IsTeamTask);
            RegisterProperty(Mileage);
            RegisterProperty(Owner);
            RegisterProperty(TaskMode);
            RegisterProperty(TotalWork);
            RegisterProperty(TaskRecurrence);
        }
    }
}
