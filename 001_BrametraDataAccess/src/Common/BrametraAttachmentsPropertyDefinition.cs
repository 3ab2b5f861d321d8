namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Internal representation of the Attachments property.
    /// </summary>
    internal sealed class BrametraAttachmentsPropertyDefinition : BrametraComplexPropertyDefinition<BrametraAttachmentCollection>
    {
        /// <summary>
        /// Initializes a new instance of AttachmentsPropertyDefinition.
        /// </summary>
        public BrametraAttachmentsPropertyDefinition()
            : base("Attachments")
        {
        }
    }
}
