using System;
using System.Text;
using System.Xml;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Internal representation of a property definition.
    /// </summary>
    public abstract class BrametraPropertyDefinition : BrametraPropertyDefinitionBase
    {
        private BrametraPropertyDefinitionFlags flags_;
        private string name_;

        /// <summary>
        /// Creates a property value from an XML node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>Property value.</returns>
        internal abstract object CreateFromXmlNode(XmlNode node);

        /// <summary>
        /// Gets a value indicating if this property is nullable.
        /// </summary>
        internal virtual bool IsNullable
        {
            // Untyped definitions always count as nullable; BrametraTypedPropertyDefinition
            // overrides this.
            get { return true; }
        }

        /// <summary>
        /// Gets the Name of this property.
        /// </summary>
        public string Name
        {
            // Used as the XML element name and written without escaping, so it must be a valid XML
            // name.
            get { return this.name_; }
        }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="name">The name.</param>
        internal BrametraPropertyDefinition(string name)
        {
            // No read/write flags unless the other constructor supplies them.
            this.flags_ = BrametraPropertyDefinitionFlags.None;
            this.name_ = name;
        }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="flags">Read/Write flags.</param>
        internal BrametraPropertyDefinition(String name, BrametraPropertyDefinitionFlags flags)
        {
            this.flags_ = flags;
            this.name_ = name;
        }


        /// <summary>
        /// Get a string representation of this property.
        /// </summary>
        /// <returns>String representation.</returns>
        public override string ToString() 
        {
            return this.Name;
        }

        /// <summary>
        /// Convert the object value to the string.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>String representation.</returns>
        public virtual string ToString(object value)
        {
            // The value must not be null.
            return value.ToString();
        }

        /// <summary>
        /// Saves to XML string.
        /// </summary>
        /// <param name="value"> Property value.</param>
        /// <remarks> Can be override, but should be fine for most scenarios.</remarks>
        internal virtual string SaveToXml(object value)
        {
            // Uses the value's own ToString(); subclasses override this where the text form
            // matters, as for doubles and dates.
            return SaveToXml(this.Name, value.ToString());
        }

        internal static string SaveToXml(string name, string value)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<");
            sb.Append(name);
            sb.Append(">");
            // Text holding any of these characters goes into CDATA instead of entity escaping. A
            // null value writes an empty element.
            if (value != null && value.IndexOfAny(new char[] { '\"', '\'', '&', '<', '>' }) != -1)
            {
                sb.Append("<![CDATA[");
                // NUL characters are removed because XML cannot hold them, and each "]]>" is split
                // across two sections: "a]]>b" becomes <![CDATA[a]]]]><![CDATA[>b]]>.
                sb.Append(value.Replace("\0", "").Replace("]]>", "]]]]><![CDATA[>"));
                sb.Append("]]>");
            }
            else
            {
                sb.Append(value);
            }
            sb.Append("</");
            sb.Append(name);
            sb.Append(">");
            return sb.ToString();
        }
    }
}
