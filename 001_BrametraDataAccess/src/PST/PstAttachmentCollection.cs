using System.Xml;
using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.PST
{
    /// <summary>
    /// Attachment collection whose entries are all built as PstFileAttachment instances.
    /// </summary>
    internal sealed class PstAttachmentCollection : BrametraAttachmentCollection
    {
        /// <summary>
        /// The owner item is handed to every attachment created when loading from XML.
        /// </summary>
        public PstAttachmentCollection(BrametraItem owner)
            : base(owner)
        {
        }

        internal override void LoadFromXmlNode(XmlNode node)
        {
            // Each child node becomes one attachment; a node with no children leaves the
            // collection unchanged.
            foreach (XmlNode attachmentNode in node.ChildNodes)
            {
                // The cast throws if Owner is not a BrametraItem.
                PstFileAttachment attachment = new PstFileAttachment((BrametraItem)Owner);
                attachment.LoadFromXmlNode(attachmentNode);
                this.AddAttachment(attachment);
            }
        }
    }
}
