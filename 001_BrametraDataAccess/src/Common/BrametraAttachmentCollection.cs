using System.Text;
using System.Xml;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Represents the attachments of an item. The owner is the item; data services set it when
    /// they put a collection into an item's property bag.
    /// </summary>
    public class BrametraAttachmentCollection : BrametraComplexPropertyCollection<BrametraAttachment>, IBrametraOwnedProperty
    {
        /// <summary>
        /// Initializes a new instance without an owner.
        /// </summary>
        public BrametraAttachmentCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance owned by the given item.
        /// </summary>
        /// <param name="owner">The item the attachments belong to.</param>
        public BrametraAttachmentCollection(BrametraItem owner)
        {
            this.Owner = owner;
        }

        #region IBrametraOwnedProperty Members

        /// <summary>
        /// Gets or sets the item the attachments belong to.
        /// </summary>
        public BrametraServiceObject Owner { get; set; }

        #endregion

        /// <summary>
        /// Adds an attachment to the collection.
        /// </summary>
        /// <param name="attachment">The attachment.</param>
        public void AddAttachment(BrametraAttachment attachment)
        {
            this.InternalAdd(attachment);
        }

        #region Xml load/save

        /// <summary>
        /// Loads from XML: each child node becomes an attachment of the owner, in document order;
        /// an ItemAttachment element gives an item attachment, any other a file attachment. Data
        /// services whose attachments carry their own ids override this.
        /// </summary>
        /// <param name="node">The node.</param>
        internal override void LoadFromXmlNode(XmlNode node)
        {
            foreach (XmlNode attachmentNode in node.ChildNodes)
            {
                BrametraAttachment attachment = attachmentNode.Name == "ItemAttachment"
                    ? (BrametraAttachment)new BrametraItemAttachment((BrametraItem)Owner)
                    : new BrametraFileAttachment((BrametraItem)Owner);
                attachment.LoadFromXmlNode(attachmentNode);
                this.AddAttachment(attachment);
            }
        }

        /// <summary>
        /// Produce an XML string with one FileAttachment or ItemAttachment element per attachment.
        /// </summary>
        /// <param name="xmlElementName">The name of the XML element that represents the collection.</param>
        /// <returns>An XML string.</returns>
        internal override string SaveToXml(string xmlElementName)
        {
            StringBuilder xml = new StringBuilder();

            xml.Append("<" + xmlElementName + ">");

            foreach (BrametraAttachment attachment in Items)
            {
                xml.Append(attachment.SaveToXml(attachment is BrametraItemAttachment ? "ItemAttachment" : "FileAttachment"));
            }

            xml.Append("</" + xmlElementName + ">");

            return xml.ToString();
        }

        #endregion
    }
}
