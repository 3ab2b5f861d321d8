using System;
using System.Xml;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Internal representation of a String property. 
    /// </summary>
    internal class BrametraStringPropertyDefinition : BrametraPropertyDefinition
    {
        public override System.Type Type
        {
            get
            {
                return typeof(string);
            }
        }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="name">The name.</param>
        internal BrametraStringPropertyDefinition(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Creates a string property value from XML.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>String property value.</returns>
        internal override object CreateFromXmlNode(XmlNode node)
        {
            // InnerText includes CDATA content, so values written in CDATA by SaveToXml read back
            // as plain text. An empty element gives an empty string, not null.
            return node.InnerText;
        }
    }
}
