using System;
using System.Xml;
using System.Text;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    ///  Internal definition of Binary property.
    /// </summary>
    /// <typeparam name="TBinaryProperty"></typeparam>
    internal class BrametraBinaryPropertyDefinition<TBinaryProperty> : BrametraPropertyDefinition where TBinaryProperty : IBrametraBinaryProperty, new()
    {
        /// <summary>
        /// Reports the wrapper type rather than byte[].
        /// </summary>
        public override System.Type Type
        {
            get 
            {
                return typeof(TBinaryProperty);
            }
        }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="name">The name.</param>
        internal BrametraBinaryPropertyDefinition(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Parses the specified string value.
        /// </summary>
        /// <param name="value">The string value.</param>
        /// <returns>Property value.</returns>
        public TBinaryProperty Parse(String value)
        {
            // Null input throws ArgumentNullException, and text that is not base64 throws
            // FormatException. An empty string gives an empty array.
            TBinaryProperty property = new TBinaryProperty();
            property.Binary = Convert.FromBase64String(value);
            return property;
        }

        /// <summary>
        /// Creates a binary property value from XML.
        /// </summary>
        /// <param name="node"> The node.</param>
        /// <returns> Binary property value.</returns>
        internal override object CreateFromXmlNode(XmlNode node)
        {
            // InnerText joins all descendant text, so the base64 must be the element's only text
            // content.
            return this.Parse(node.InnerText);
        }

        /// <summary>
        /// Saves to XML.
        /// </summary>
        /// <param name="value"> Property value</param>
        internal override string SaveToXml(object value)
        {
            TBinaryProperty binaryProperty = (TBinaryProperty)value;
            return SaveToXml(this.Name, binaryProperty.Binary);
        }

        /// <summary>
        /// Saves to XML.
        /// </summary>
        /// <param name="name">The element name.</param>
        /// <param name="value">The value.</param>
        /// <returns>XML data.</returns>
        internal static string SaveToXml(string name, byte[] value)
        {
            // The value must not be null. Base64 needs no XML escaping; for example, name "Data"
            // and bytes 1, 2, 3 give <Data>AQID</Data>.
            StringBuilder sb = new StringBuilder();
            sb.Append("<");
            sb.Append(name);
            sb.Append(">");     
            sb.Append(Convert.ToBase64String(value));
            sb.Append("</");
            sb.Append(name);
            sb.Append(">");
            return sb.ToString();
        }
    }
}
