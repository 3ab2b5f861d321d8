using System;
using System.Xml;
using System.Text;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Internal definition of a Binary Array property.
    /// </summary>
    /// <typeparam name="TBinaryArrayProperty"></typeparam>
    internal class BrametraBinaryArrayPropertyDefinition<TBinaryArrayProperty> : BrametraPropertyDefinition where TBinaryArrayProperty : IBrametraBinaryArrayProperty, new()
    {
        /// <summary>
        /// Reports the wrapper type, not byte[][], as the value type.
        /// </summary>
        public override System.Type Type
        {
            get
            {
                return typeof(TBinaryArrayProperty);
            }
        }
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="name">The name.</param>
        internal BrametraBinaryArrayPropertyDefinition(string name)
            : base(name)
        {
        }
        /// <summary>
        /// Creates a binary property value from an XML node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>Binary property value.</returns>
        internal override object CreateFromXmlNode(XmlNode node)
        {
            // There is one slot per child node, whatever the child's name. Zero children give an
            // empty array, and text that is not base64 throws FormatException.
            TBinaryArrayProperty property = new TBinaryArrayProperty();
            property.BinaryArray = new byte[node.ChildNodes.Count][];
            for (int i = 0; i < node.ChildNodes.Count; i++)
            {
                property.BinaryArray[i] = Convert.FromBase64String(node.ChildNodes[i].InnerText);
            }
            return property;
        }
        /// <summary>
        /// Saves to XML.
        /// </summary>
        /// <param name="value">Property value.</param>
        internal override string SaveToXml(object value)
        {
            // BinaryArray must not be null, and no entry may be null. Base64 uses only letters,
            // digits, '+', '/' and '=', so the text needs no XML escaping.
            IBrametraBinaryArrayProperty property = (IBrametraBinaryArrayProperty)value;
            StringBuilder sb = new StringBuilder();
            sb.Append("<");
            sb.Append(Name);
            sb.Append(">");
            foreach (byte[] t in property.BinaryArray)
            {
                sb.Append("<Binary>");
                sb.Append(Convert.ToBase64String(t));
                sb.Append("</Binary>");
            }
            sb.Append("</");
            sb.Append(Name);
            sb.Append(">");
            return sb.ToString();
        }
    }
}
