#region Namespace


#endregion

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Represents the schema of an e-mail message.
    /// </summary>
    internal class BrametraEmailMessageSchema : BrametraItemSchema
    {
        #region Properties

        /// <summary>
        /// Represents the ToRecipients property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition ToRecipients =
            new BrametraComplexPropertyDefinition<BrametraEmailAddressCollection>("ToRecipients");

        /// <summary>
        /// Represents the BccRecipients property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition BccRecipients =
            new BrametraComplexPropertyDefinition<BrametraEmailAddressCollection>("BccRecipients");

        /// <summary>
        /// Represents the CcRecipients property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition CcRecipients =
            new BrametraComplexPropertyDefinition<BrametraEmailAddressCollection>("CcRecipients");

        /// <summary>
        /// Represents the ConversationIndex property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition ConversationIndex =
            new BrametraBinaryPropertyDefinition<BrametraBinaryProperty>("ConversationIndex");

        /// <summary>
        /// Represents the ConversationTopic property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition ConversationTopic =
            new BrametraWrappedStringPropertyDefinition("ConversationTopic");

        /// <summary>
        /// Represents the From property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition From =
            new BrametraComplexPropertyDefinition<BrametraEmailAddress>("From");

        /// <summary>
        /// Represents the InternetMessageId property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition InternetMessageId =
            new BrametraWrappedStringPropertyDefinition("InternetMessageId");

        /// <summary>
        /// Represents the References property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition References =
            new BrametraWrappedStringPropertyDefinition("References");

        /// <summary>
        /// Represents the Sender property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Sender =
            new BrametraComplexPropertyDefinition<BrametraEmailAddress>("Sender");

        /// <summary>
        /// Represents the ReceivedBy property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition ReceivedBy =
            new BrametraComplexPropertyDefinition<BrametraEmailAddress>("ReceivedBy");

        /// <summary>
        /// Represents the ReceivedRepresenting property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition ReceivedRepresenting =
            new BrametraComplexPropertyDefinition<BrametraEmailAddress>("ReceivedRepresenting");

        #endregion

        /// <summary>
        /// Represents an instance of the schema, and is used to optimize performance of 
        /// Item.Bind() when used with the property set 
        /// FirstClassProperties.
        /// </summary>
        public static readonly BrametraEmailMessageSchema Instance = new BrametraEmailMessageSchema();

        /// <summary>
        /// Initializes a new instance of the e-mail message schema.
        /// </summary>
        internal BrametraEmailMessageSchema()
        {
        }

        /// <summary>
        /// Registers the properties.
        /// </summary>
        internal override void RegisterProperties()
        {
            // The base call registers the item properties first.
            base.RegisterProperties();

            RegisterProperty(ToRecipients);
            RegisterProperty(BccRecipients);
            RegisterProperty(CcRecipients);
            RegisterProperty(ConversationIndex);
            RegisterProperty(ConversationTopic);
            RegisterProperty(From);
            RegisterProperty(InternetMessageId);
            RegisterProperty(References);
            RegisterProperty(Sender);
            RegisterProperty(ReceivedBy);
            RegisterProperty(ReceivedRepresenting);
        }
    }
}
