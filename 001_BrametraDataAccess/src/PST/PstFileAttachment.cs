using System;
using System.Xml;

namespace Brametra.DataAccess.PST
{
	using Brametra.DataAccess.Common;

	internal sealed class PstFileAttachment : BrametraFileAttachment
	{
		public PstFileAttachment(BrametraItem owner)
			: base(owner)
		{
		}

		/// <summary>
		/// Load from xml
		/// </summary>
		/// <param name="node"></param>
		internal override void LoadFromXmlNode(XmlNode node)
		{
			foreach (XmlNode child in node.ChildNodes)
			{
				// InnerText is taken once per child and parsed according to the element name.
				var val = child.InnerText;
				switch (child.Name)
				{
					// uint.Parse throws on an empty or non-numeric Id, which aborts loading of the
					// whole attachment.
					case "Id": Id = new PstAttachmentId(uint.Parse(val)); break;
					case "Name": Name = val; break;
					case "ContentType": ContentType = val; break;
					case "ContentId": ContentId = val; break;
					case "ContentLocation": ContentLocation = val; break;
					// Content arrives as base64; malformed text throws FormatException here.
					case "Content": Content = Convert.FromBase64String(val); break;
					case "Size": Size = int.Parse(val); break;
					// .Value throws when ParseString yields no value, so a LastModifiedTime
					// element must be parseable.
					case "LastModifiedTime": LastModifiedTime = BrametraDateTimePropertyDefinition.ParseString(val).Value; break;
					case "IsInline": IsInline = bool.Parse(val); break;
					case "FileName": FileName = val; break;
					// Unknown element names are ignored; a repeated element overwrites the earlier
					// value.
					case "IsContactPhoto": IsContactPhoto = bool.Parse(child.InnerText); break;
				}
			}
		}
	}

}
