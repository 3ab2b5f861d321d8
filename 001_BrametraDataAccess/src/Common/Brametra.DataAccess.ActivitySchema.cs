/*
 * Two schema classes build their property lists by extending an inherited schema. The activity
 * schema adds log type, description, start, end and duration to the email message schema. The
 * contact group schema adds display name and file-under, both reused from the contact schema, and
 * a binary-array member list to the item schema. Each override calls the base registration first,
 * so inherited properties come before its own. Each class exposes a static Instance, declared
 * after its definition fields; static initializers run in textual order, so those fields are
 * already set when Instance is built.
 */
namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Represents an activity definition.  An activity is an item specifically created
    /// to help Microsoft Outlook track the user's activities.
    /// </summary>
    internal class BrametraActivitySchema : BrametraEmailMessageSchema
    {
        #region Register Properties
        internal override void RegisterProperties()
        {
            // Runs first so the email message properties are registered ahead of the log ones.
            base.RegisterProperties();

            RegisterProperty(LogType);
            RegisterProperty(LogTypeDesc);
            RegisterProperty(LogStart);
            RegisterProperty(LogEnd);
            RegisterProperty(LogDuration);
        }
        #endregion

        /// <summary>
        /// When saved, text containing quotes, ampersands or angle brackets is wrapped in a CDATA
        /// section.
        /// </summary>
        public static readonly BrametraPropertyDefinition LogType
            = new BrametraWrappedStringPropertyDefinition(
                "LogType");


        public static readonly BrametraPropertyDefinition LogTypeDesc
            = new BrametraWrappedStringPropertyDefinition(
                "LogTypeDesc");


        /// <summary>
        /// Read and written as "yyyyMMdd HH:mm:ss" in UTC, so "20240102 08:30:00" parses as 08:30
        /// UTC. Empty text gives null.
        /// </summary>
        public static readonly BrametraPropertyDefinition LogStart
            = new BrametraDateTimePropertyDefinition(
                "LogStart");


        public static readonly BrametraPropertyDefinition LogEnd
            = new BrametraDateTimePropertyDefinition(
                    "LogEnd");
        /// <summary>
        /// Non-nullable int parsed with the invariant culture, so the text "90" becomes 90.
        /// </summary>
        public static readonly BrametraPropertyDefinition LogDuration
            = new BrametraIntPropertyDefinition(
                "LogDuration");



        /// <summary>
        /// Singleton instance of the ActivitySchema.
        /// </summary>
        public static readonly BrametraActivitySchema Instance = new BrametraActivitySchema();
    }

    /// <summary>
    /// Represents a DistributionList (contact group) 
    /// </summary>
    internal class BrametraContactGroupSchema : BrametraItemSchema
    {
        #region InternalRegister Properties

        internal override void RegisterProperties()
        {
            base.RegisterProperties();

            RegisterProperty(DisplayName);
            RegisterProperty(FileUnder);
            RegisterProperty(OneOffMembers);
        }
        #endregion

        internal BrametraContactGroupSchema()
        {
        }

        /// <summary>
        /// This is the same definition object as the contact schema's, so both schemas share one
        /// instance.
        /// </summary>
        public static readonly BrametraPropertyDefinition DisplayName = BrametraContactSchema.DisplayName;

        public static readonly BrametraPropertyDefinition FileUnder = BrametraContactSchema.FileUnder;
        /// <summary>
        /// Each child element is base64-decoded into one byte array and written back as a Binary
        /// child.
        /// </summary>
        public static readonly BrametraPropertyDefinition OneOffMembers
            = new BrametraBinaryArrayPropertyDefinition<BrametraOneOffMembers>(
                "OneOffMembers");
        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static readonly BrametraContactGroupSchema Instance = new BrametraContactGroupSchema();
    }

}
