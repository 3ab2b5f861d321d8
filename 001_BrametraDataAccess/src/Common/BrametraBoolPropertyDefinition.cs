using System;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Internal representation of a Boolean property.
    /// </summary>
    internal class BrametraBoolPropertyDefinition : BrametraGenericPropertyDefinition<bool>
    {
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="name">The name.</param>
        internal BrametraBoolPropertyDefinition(string name)
            : base(name)
        {
        }

        /// <summary>
        /// With isNullable set, Type reports bool? instead of bool.
        /// </summary>
        internal BrametraBoolPropertyDefinition(string name, bool isNullable)
            : base(name, isNullable)
        {
        }

        /// <summary>
        /// Parses the specified string value.
        /// </summary>
        /// <param name="value">The string value.</param>
        /// <returns>Property value.</returns>
        public override object Parse(string value)
        {
            // A missing or empty value counts as false instead of failing conversion. Other text
            // must be "true" or "false" in any case; "1" throws FormatException.
            if (String.IsNullOrEmpty(value))
            {
                value = "false";
            }
            return base.Parse(value);
        }
        /// <summary>
        /// Convert string set
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>String representation value.</returns>
        public override string ToString(object value)
        {
            // Lowercase, unlike bool.ToString(), which gives "True" and "False".
            if ((bool)value)
            {
                return "true";
            }
            return "false";
        }
    }    
}
