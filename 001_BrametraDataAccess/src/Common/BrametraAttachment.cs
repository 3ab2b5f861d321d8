using System;
using System.Text;
using System.Xml;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Represents an attachment of an item. The owner item is fixed at construction.
    /// </summary>
    public abstract class BrametraAttachment : BrametraComplexProperty, ICloneable
    {
        /// <summary>
        /// PidTagNativeBody value of a body whose native format is RTF.
        /// </summary>
        private const int NATIVE_BODY_RTF = 2;

        private BrametraItem owner_;

        /// <summary>
        /// Initializes a new instance owned by the given item.
        /// </summary>
        /// <param name="owner">The item the attachment belongs to.</param>
        protected BrametraAttachment(BrametraItem owner)
        {
            this.owner_ = owner;
        }

        #region Properties

        /// <summary>
        /// Gets the item the attachment belongs to.
        /// </summary>
        public BrametraItem Owner
        {
            get { return this.owner_; }
        }

        /// <summary>
        /// Gets the id of the attachment; it is set by the data service that created it.
        /// </summary>
        public virtual BrametraAttachmentId Id { get; protected set; }

        /// <summary>
        /// Gets or sets the name of the attachment.
        /// </summary>
        public virtual string Name { get; set; }

        /// <summary>
        /// Gets or sets the content type of the attachment.
        /// </summary>
        public virtual string ContentType { get; set; }

        /// <summary>
        /// Gets or sets the content Id of the attachment, used to reference it from an HTML body.
        /// </summary>
        public virtual string ContentId { get; set; }

        /// <summary>
        /// Gets or sets the content location of the attachment.
        /// </summary>
        public virtual string ContentLocation { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the attachment is shown in the body rather than
        /// in the attachment list.
        /// </summary>
        public virtual bool IsInline { get; set; }

        /// <summary>
        /// Gets or sets the size of the attachment in bytes.
        /// </summary>
        public int Size { get; set; }

        /// <summary>
        /// Gets or sets the date and time the attachment was last modified.
        /// </summary>
        public DateTime LastModifiedTime { get; set; }

        /// <summary>
        /// Gets or sets the attachment flags (PidTagAttachmentFlags): 0x1 invisible in HTML,
        /// 0x2 invisible in RTF, 0x4 rendered in the body.
        /// </summary>
        public int AttachmentFlags { get; set; }

        #endregion

        /// <summary>
        /// Outlook shows every attachment of a message whose native body is RTF as an object in
        /// the body itself. Such an attachment is not an inline (content-id) attachment: when the
        /// owner's body is RTF, IsInline is cleared and true is returned.
        /// </summary>
        internal bool IsInlineAttachmentInRtfMessage()
        {
            if (this.Owner.Body.NativeBody != NATIVE_BODY_RTF)
            {
                return false;
            }

            this.IsInline = false;
            return true;
        }

        /// <summary>
        /// Copies the properties to another attachment. The id stays with this attachment: it only
        /// has a meaning for the data service that made it.
        /// </summary>
        /// <param name="target">The attachment to copy to.</param>
        public virtual void CopyAllPropertiesTo(BrametraAttachment target)
        {
            target.Name = this.Name;
            target.ContentType = this.ContentType;
            target.ContentId = this.ContentId;
            target.ContentLocation = this.ContentLocation;
            target.IsInline = this.IsInline;
            target.Size = this.Size;
            target.LastModifiedTime = this.LastModifiedTime;
            target.AttachmentFlags = this.AttachmentFlags;
        }

        #region ICloneable Members

        public abstract object Clone();

        #endregion

        #region Xml veriosns sharing methods

        /// <summary>
        /// Loads the properties from the child elements; unknown names are ignored. The id is not
        /// read here: the data services that store attachments in XML read their own ids.
        /// </summary>
        /// <param name="node">The node.</param>
        internal override void LoadFromXmlNode(XmlNode node)
        {
            foreach (XmlNode childNode in node.ChildNodes)
            {
                string value = childNode.InnerText;
                switch (childNode.Name)
                {
                    case "Name": Name = value; break;
                    case "ContentType": ContentType = value; break;
                    case "ContentId": ContentId = value; break;
                    case "ContentLocation": ContentLocation = value; break;
                    case "Size": Size = int.Parse(value); break;
                    case "LastModifiedTime": LastModifiedTime = BrametraDateTimePropertyDefinition.ParseString(value).Value; break;
                    case "IsInline": IsInline = bool.Parse(value); break;
                    case "AttachmentFlags": AttachmentFlags = int.Parse(value); break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// Produce an XML string with one child element per property, the names that
        /// LoadFromXmlNode and the data services read. Null strings are not written.
        /// </summary>
        /// <param name="xmlElementName">The name of the XML element that represents the attachment.</param>
        /// <returns>An XML string.</returns>
        internal override string SaveToXml(string xmlElementName)
        {
            StringBuilder xml = new StringBuilder();

            xml.Append("<" + xmlElementName + ">");
            AppendPropertiesXml(xml);
            xml.Append("</" + xmlElementName + ">");

            return xml.ToString();
        }

        /// <summary>
        /// Appends the child elements of the attachment; derived attachments add theirs after the
        /// base ones.
        /// </summary>
        protected virtual void AppendPropertiesXml(StringBuilder xml)
        {
            if (Id != null)
                xml.Append(BrametraWrappedStringPropertyDefinition.SaveToXml("Id", Id.ToString()));
            if (Name != null)
                xml.Append(BrametraWrappedStringPropertyDefinition.SaveToXml("Name", Name));
            if (ContentType != null)
                xml.Append(BrametraWrappedStringPropertyDefinition.SaveToXml("ContentType", ContentType));
            if (ContentId != null)
                xml.Append(BrametraWrappedStringPropertyDefinition.SaveToXml("ContentId", ContentId));
            if (ContentLocation != null)
                xml.Append(BrametraWrappedStringPropertyDefinition.SaveToXml("ContentLocation", ContentLocation));
            xml.Append(BrametraPropertyDefinition.SaveToXml("Size", Size.ToString()));
            xml.Append(BrametraDateTimePropertyDefinition.SaveToXml("LastModifiedTime", LastModifiedTime));
            xml.Append(BrametraPropertyDefinition.SaveToXml("IsInline", IsInline ? "true" : "false"));
            xml.Append(BrametraPropertyDefinition.SaveToXml("AttachmentFlags", AttachmentFlags.ToString()));
        }

        #endregion
    }
}
