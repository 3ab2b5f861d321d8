using System;
using System.Globalization;
using System.Xml;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Internal representation of a property that derives from a generic type
    /// i.e. {possibly Nullable}{typename} e.g. int, NullableOf(int), bool etc.
    /// </summary>
    /// <typeparam name="TPropertyValue">Primitive type associated with this property.</typeparam>
    internal class BrametraGenericPropertyDefinition<TPropertyValue> : BrametraTypedPropertyDefinition where TPropertyValue : struct
    {
        /// <summary>
        /// Gets the .Net Type corresponding to this property definition.
        /// </summary>
        public override Type Type
        {
            // Nullable definitions report TPropertyValue? so callers can store null.
            get 
            {
                if (!this.IsNullable)
                {
                    return typeof(TPropertyValue);
                }
                return typeof(Nullable<TPropertyValue>);
            }
        }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="name">The name.</param>
        internal BrametraGenericPropertyDefinition(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="isNullable">If the property is nullable.</param>
        internal BrametraGenericPropertyDefinition(string name, bool isNullable)
            : base(name, isNullable)
        {
        }

        /// <summary>
        /// Parses the specified string value.
        /// </summary>
        /// <param name="value">The string value.</param>
        /// <returns>Property value.</returns>
        public virtual object Parse(string value)
        {
            // Virtual so subclasses can adjust the text first, as the bool definition does for
            // empty input.
            return BrametraGenericPropertyDefinition<TPropertyValue>.Parse<TPropertyValue>(value);
        }

        /// <summary>
        /// Uses invariant culture, so "1.5" parses the same on every machine. Null throws
        /// InvalidCastException for value types, and unparsable text throws FormatException.
        /// </summary>
        internal static T Parse<T>(string value)
        {
            if (!typeof(T).IsEnum)
            {
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            else
            {
                // Enum names match ignoring case, and numeric text such as "2" is accepted too.
                return (T)Enum.Parse(typeof(T), value, true);
            }
        }

        /// <summary>
        /// Creates the specialized property value from an XML node.
        /// </summary>
        /// <param name="node"> The node.</param>
        /// <returns>Generic property value.</returns>
        internal override object CreateFromXmlNode(XmlNode node)
        {
            // Goes through the virtual Parse so subclass handling also applies to XML input.
            return this.Parse(node.InnerText);
        }
    }
}
