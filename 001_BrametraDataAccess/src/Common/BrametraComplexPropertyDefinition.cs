using System;
using System.Xml;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Internal representation of a complex property.
    /// </summary>
    /// <typeparam name="TPropertyValue"> Complex property value type.</typeparam>
    internal class BrametraComplexPropertyDefinition<TPropertyValue> : BrametraPropertyDefinition where TPropertyValue : BrametraComplexProperty, new()
    {
        /// <summary>
        /// IsNullable is not overridden on this path, so it is always true for complex properties.
        /// </summary>
        public override System.Type Type
        {
            get
            {
                return typeof(TPropertyValue);
            }
        }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="name">The name.</param>
        internal BrametraComplexPropertyDefinition(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="flags">The read/write flags.</param>
        internal BrametraComplexPropertyDefinition(string name, BrametraPropertyDefinitionFlags flags)
            : base(name, flags)
        {
        }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="isNullable">If the property is nullable.</param>
        internal BrametraComplexPropertyDefinition(string name, bool isNullable)
            : base(name)
        {
        }

        /// <summary>
        /// Creates the complex property value from an XML node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>Complex property.</returns>
        internal override object CreateFromXmlNode(XmlNode node)
        {
            // A new value is made on every call, so parsed values never share state. The value
            // type reads its own fields from the node.
            BrametraComplexProperty property = new TPropertyValue();
            property.LoadFromXmlNode(node);
            return property;
        }

        /// <summary>
        /// Saves to XML.
        /// </summary>
        /// <param name="value"> Property value.</param>
        internal override string SaveToXml(object value)
        {
            // The value must derive from BrametraComplexProperty or InvalidCastException is
            // thrown. It writes itself under this definition's Name.
            return ((BrametraComplexProperty)value).SaveToXml(this.Name);
        }
    }
}
