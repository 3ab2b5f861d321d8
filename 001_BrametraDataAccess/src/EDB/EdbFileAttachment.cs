namespace Brametra.DataAccess.EDB
{
	using System;
	using System.Xml;
	using Common;

    /// <summary>
    /// Attachment whose values are filled from an XML element, one child element per property.
    /// </summary>
    internal sealed class EdbFileAttachment : BrametraFileAttachment
	{
		public EdbFileAttachment(BrametraItem owner) : base(owner) {}

		internal override void LoadFromXmlNode(XmlNode node)
		{
            string value;

            // Child elements are matched by name; unknown names are ignored and a repeated name
            // overwrites the earlier value.
            foreach (XmlNode childNode in node.ChildNodes)
            {
                value = childNode.InnerText;

                switch (childNode.Name)
                {
                    case "Id":
                        Id = new EdbAttachmentId(value);
                        break;
                    case "Name":
                        Name = value;
                        break;
                    case "ContentType":
                        ContentType = value;
                        break;
                    case "ContentId":
                        ContentId = value;
                        break;
                    case "ContentLocation":
                        ContentLocation = value;
                        break;
                    case "Content":
                        // Content is base64 text; malformed text throws FormatException and stops
                        // loading the remaining children.
                        Content = Convert.FromBase64String(value);
                        break;
                    case "Size":
                        // Size, LastModifiedTime and IsInline parse strictly, so empty or
                        // malformed text throws instead of leaving a default.
                        Size = int.Parse(value);
                        break;
                    case "LastModifiedTime":
                        LastModifiedTime = BrametraDateTimePropertyDefinition.ParseString(value).Value;
                        break;
                    case "IsInline":
                        IsInline = bool.Parse(value);
                        break;
                    default:
                        break;
                }
            }
		}
	}
}
