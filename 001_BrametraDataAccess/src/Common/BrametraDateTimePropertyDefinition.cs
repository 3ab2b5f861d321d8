using System;
using System.Xml;
using System.Globalization;
using System.Text;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Internal representation of a DateTime property.
    /// </summary>
    internal class BrametraDateTimePropertyDefinition : BrametraTypedPropertyDefinition
    {
        /// <summary>
        /// Gets the .Net Type corresponding to this property definition.
        /// </summary>
        public override System.Type Type
        {
            // Follows IsNullable, which is false when the single-argument constructor is used.
            get
            {
                if (!this.IsNullable)
                {
                    return typeof(DateTime);
                }
                return typeof(DateTime?);
            }
        }


        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        internal BrametraDateTimePropertyDefinition(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <param name="isNullable">If the property is nullable</param>
        internal BrametraDateTimePropertyDefinition(string name, bool isNullable)
            : base(name, isNullable)
        {
        }

        /// <summary>
        /// Parses the specified string value.
        /// </summary>
        /// <param name="value">The string value.</param>
        /// <returns>Property value.</returns>
        internal object Parse(string value)
        {
            return BrametraDateTimePropertyDefinition.ParseString(value);
        }


        /// <summary>
        /// Parses the given string to produce a DateTime value.
        /// </summary>
        /// <param name="value">The string value to be parsed.</param>
        /// <returns>ParsedStringValue.</returns>
        internal static DateTime? ParseString(string value)
        {
            // Null or empty text gives null, even when IsNullable is false.
            if (String.IsNullOrEmpty(value))
            {
                return null;                
            }
            // Only the exact pattern is accepted, with a single space before the time; anything
            // else throws FormatException. The text is taken as UTC and the result has Kind Utc.
            return ((DateTime?)DateTime.ParseExact(value, "yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal));
        }

        /// <summary>
        /// Creates a DateTime property value from XML.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>DateTime property value.</returns>
        internal override object CreateFromXmlNode(XmlNode node)
        {
            return Parse(node.InnerText);
        }

        /// <summary>
        /// Saves to XML.
        /// </summary>
        /// <param name="value">Property value.</param>
        internal override string SaveToXml(object value)
        {
            // The value must be a non-null DateTime; unboxing null throws NullReferenceException.
            DateTime dt = (DateTime)value;
            return SaveToXml(Name, dt);
        }

        internal static string SaveToXml(string name, DateTime dt)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<");
            sb.Append(name);
            sb.Append(">");
            // A local value is converted to UTC, since ParseString treats this text as UTC.
            if (dt.Kind == DateTimeKind.Local)
            {
                dt = dt.ToUniversalTime();
            }
            sb.Append(dt.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture));
            sb.Append("</");
            sb.Append(name);
            sb.Append(">");
            return sb.ToString();
        }
    }
}
