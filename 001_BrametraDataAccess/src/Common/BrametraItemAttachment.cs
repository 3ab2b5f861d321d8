using System;
using System.Text;
using System.Xml;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Represents an item attached to another item, such as a forwarded message or a modified
    /// occurrence of a recurring appointment.
    /// </summary>
    public class BrametraItemAttachment : BrametraAttachment
    {
        /// <summary>
        /// Initializes a new instance owned by the given item.
        /// </summary>
        /// <param name="owner">The item the attachment belongs to.</param>
        public BrametraItemAttachment(BrametraItem owner)
            : base(owner)
        {
        }

        #region Properties

        /// <summary>
        /// Gets or sets the attached item.
        /// </summary>
        public BrametraItem Item { get; set; }

        /// <summary>
        /// Gets or sets the start of the occurrence, for an attachment that holds a modified
        /// occurrence (PidTagExceptionStartTime).
        /// </summary>
        public DateTime? ExceptionStartTime { get; set; }

        /// <summary>
        /// Gets or sets the end of the occurrence (PidTagExceptionEndTime).
        /// </summary>
        public DateTime? ExceptionEndTime { get; set; }

        /// <summary>
        /// Gets or sets the original start of the occurrence (PidTagExceptionReplaceTime).
        /// </summary>
        public DateTime? ExceptionReplaceTime { get; set; }

        #endregion

        /// <summary>
        /// Copies the properties to another attachment. An item attachment target gets the same
        /// attached item and the occurrence times.
        /// </summary>
        /// <param name="target">The attachment to copy to.</param>
        public override void CopyAllPropertiesTo(BrametraAttachment target)
        {
            base.CopyAllPropertiesTo(target);

            BrametraItemAttachment itemAttachment = target as BrametraItemAttachment;
            if (itemAttachment != null)
            {
                itemAttachment.Item = this.Item;
                itemAttachment.ExceptionStartTime = this.ExceptionStartTime;
                itemAttachment.ExceptionEndTime = this.ExceptionEndTime;
                itemAttachment.ExceptionReplaceTime = this.ExceptionReplaceTime;
            }
        }

        #region ICloneable Members

        /// <summary>
        /// A copy with the same owner, id and attached item.
        /// </summary>
        public override object Clone()
        {
            BrametraItemAttachment clone = new BrametraItemAttachment(this.Owner);
            clone.Id = this.Id;
            CopyAllPropertiesTo(clone);
            return clone;
        }

        #endregion

        #region Xml veriosns sharing methods

        /// <summary>
        /// Loads the common attachment properties and the occurrence times. The attached item is
        /// not read back: it is made by the data service of the owner.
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
                    case "ExceptionStartTime": ExceptionStartTime = BrametraDateTimePropertyDefinition.ParseString(value); break;
                    case "ExceptionEndTime": ExceptionEndTime = BrametraDateTimePropertyDefinition.ParseString(value); break;
                    case "ExceptionReplaceTime": ExceptionReplaceTime = BrametraDateTimePropertyDefinition.ParseString(value); break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// Writes the common properties, the occurrence times that are set and the attached item's
        /// properties inside an Item element.
        /// </summary>
        protected override void AppendPropertiesXml(StringBuilder xml)
        {
            base.AppendPropertiesXml(xml);

            if (ExceptionStartTime.HasValue)
                xml.Append(BrametraDateTimePropertyDefinition.SaveToXml("ExceptionStartTime", ExceptionStartTime.Value));
            if (ExceptionEndTime.HasValue)
                xml.Append(BrametraDateTimePropertyDefinition.SaveToXml("ExceptionEndTime", ExceptionEndTime.Value));
            if (ExceptionReplaceTime.HasValue)
                xml.Append(BrametraDateTimePropertyDefinition.SaveToXml("ExceptionReplaceTime", ExceptionReplaceTime.Value));
            if (Item != null)
            {
                xml.Append("<Item>");
                foreach (string property in Item.PropertyBag.SaveToXmlList())
                {
                    xml.Append(property);
                }
                xml.Append("</Item>");
            }
        }

        #endregion
    }
}
