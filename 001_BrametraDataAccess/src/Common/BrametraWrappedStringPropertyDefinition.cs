/*
 * Reads a string property as the node's inner text and writes it through its own static SaveToXml.
 * The value is cast to string, so a null value writes an empty element.
 */
using System;
using System.Xml;
using System.Text;

namespace Brametra.DataAccess.Common
{
    internal class BrametraWrappedStringPropertyDefinition : BrametraStringPropertyDefinition
    {
        internal BrametraWrappedStringPropertyDefinition(string name)
            : base(name)
        {

        }
        internal override object CreateFromXmlNode(XmlNode node)
        {
            return node.InnerText;
        }

        internal override string SaveToXml(object value)
        {
            return SaveToXml(this.Name, (string)value);
        }

        internal static string SaveToXml(string name, string value)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<");
            sb.Append(name);
            sb.Append(">");
            // Same CDATA rules as BrametraPropertyDefinition.SaveToXml: NUL removed and "]]>"
            // split across sections.
            if (value != null && value.IndexOfAny(new char[] { '\"', '\'', '&', '<', '>' }) != -1)
            {
                // Example: "a]]>b" becomes "<![CDATA[a]]]]><![CDATA[>b]]>", which an XML parser
                // reads back as "a]]>b".
                sb.Append("<![CDATA[");
                sb.Append(value.Replace("\0", "").Replace("]]>", "]]]]><![CDATA[>"));
                sb.Append("]]>");
            }
            else
            {
                // Text without any of the five special characters is written as is.
                sb.Append(value);
            }
            sb.Append("</");
            sb.Append(name);
            sb.Append(">");
            return sb.ToString();

        }
    }
}
