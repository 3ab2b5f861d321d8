#region Namespace


#endregion

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Represents the schema of a meeting message.
    /// </summary>
    internal class BrametraMeetingMessageSchema : BrametraEmailMessageSchema
    {
        #region Properties

        /// <summary>
        /// Represents the Where property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Where = new BrametraWrappedStringPropertyDefinition("Where");

        #endregion

        /// <summary>
        /// Registers the properties.
        /// </summary>
        internal override void RegisterProperties()
        {
            // The base call registers the email message properties first, so Where is added on top
            // of them.
            base.RegisterProperties();

            // Where is a wrapped string, separate from the Location definition that the request
            // and cancellation schemas share with appointments.
            RegisterProperty(Where);
        }
    }
}
