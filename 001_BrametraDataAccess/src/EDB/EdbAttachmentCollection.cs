using System.Xml;
using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.EDB
{
    /// <summary>
    /// Attachment collection whose entries are all built as EdbFileAttachment instances.
    /// </summary>
    internal sealed class EdbAttachmentCollection : BrametraAttachmentCollection
    {
        public EdbAttachmentCollection()
            : base()
        {
        }

        /// <summary>
        /// The owner item is handed to every attachment created when loading from XML.
        /// </summary>
        public EdbAttachmentCollection(BrametraItem owner)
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
                EdbFileAttachment attachment = new EdbFileAttachment((Common.BrametraItem)Owner);
                attachment.LoadFromXmlNode(attachmentNode);
                this.AddAttachment(attachment);
            }
        }
    }
}
