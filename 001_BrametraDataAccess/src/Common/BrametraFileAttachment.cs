using System;
using System.Text;
using System.Xml;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Represents a file attached to an item.
    /// </summary>
    public class BrametraFileAttachment : BrametraAttachment
    {
        /// <summary>
        /// Initializes a new instance owned by the given item.
        /// </summary>
        /// <param name="owner">The item the attachment belongs to.</param>
        public BrametraFileAttachment(BrametraItem owner)
            : base(owner)
        {
        }

        #region Properties

        /// <summary>
        /// Gets or sets the content of the attachment.
        /// </summary>
        public byte[] Content { get; set; }

        /// <summary>
        /// Gets or sets the path of a file that holds the content, for data services that pass the
        /// content through a file (PST).
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the attachment is the picture of a contact.
        /// </summary>
        public bool IsContactPhoto { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether SaveToXml writes the content (base64). Off by
        /// default: data services that pass the content through FileName don't need it in the
        /// XML.
        /// </summary>
        public bool SaveContentToXml { get; set; }

        #endregion

        /// <summary>
        /// Copies the properties, the content included, to another attachment. The content array
        /// is copied, so the two attachments don't share it.
        /// </summary>
        /// <param name="target">The attachment to copy to.</param>
        public override void CopyAllPropertiesTo(BrametraAttachment target)
        {
            base.CopyAllPropertiesTo(target);

            BrametraFileAttachment fileAttachment = target as BrametraFileAttachment;
            if (fileAttachment != null)
            {
                fileAttachment.Content = this.Content != null ? (byte[])this.Content.Clone() : null;
                fileAttachment.IsContactPhoto = this.IsContactPhoto;
            }
        }

        #region ICloneable Members

        /// <summary>
        /// A copy with the same owner and id.
        /// </summary>
        public override object Clone()
        {
            BrametraFileAttachment clone = new BrametraFileAttachment(this.Owner);
            clone.Id = this.Id;
            CopyAllPropertiesTo(clone);
            clone.FileName = this.FileName;
            return clone;
        }

        #endregion

        #region Xml veriosns sharing methods

        /// <summary>
        /// Loads the common attachment properties and the file ones: Content (base64), FileName
        /// and IsContactPhoto.
        /// </summary>
        /// <param name="node">The node.</param>
        internal override void LoadFromXmlNode(XmlNode node)
        {
            base.LoadFromXmlNode(node);

            foreach (XmlNode childNode in node.ChildNodes)
            {
                string value = childNode.InnerText;
                switch (childNode.Name)
                {
                    case "Content": Content = Convert.FromBase64String(value); break;
                    case "FileName": FileName = value; break;
                    case "IsContactPhoto": IsContactPhoto = bool.Parse(value); break;
                    default: break;
                }
            }
        }

        protected override void AppendPropertiesXml(StringBuilder xml)
        {
            base.AppendPropertiesXml(xml);

            if (SaveContentToXml && Content != null)
                xml.Append(BrametraBinaryPropertyDefinition<BrametraBinaryProperty>.SaveToXml("Content", Content));
            if (FileName != null)
                xml.Append(BrametraWrappedStringPropertyDefinition.SaveToXml("FileName", FileName));
            xml.Append(BrametraPropertyDefinition.SaveToXml("IsContactPhoto", IsContactPhoto ? "true" : "false"));
        }

        #endregion
    }
}
