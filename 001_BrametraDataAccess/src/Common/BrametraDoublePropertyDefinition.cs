using System;
using System.Globalization;


namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Internal representation of a Double property.
    /// </summary>
    internal class BrametraDoublePropertyDefinition : BrametraGenericPropertyDefinition<double>
    {
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="name">The name.</param>
        internal BrametraDoublePropertyDefinition(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="isNullable">If the property is nullable.</param>
        internal BrametraDoublePropertyDefinition(string name, bool isNullable)
            : base(name, isNullable)
        {
        }

        /// <summary>
        /// Saves to XML.
        /// </summary>
        /// <param name="value"> Property value.</param>
        internal override string SaveToXml(object value)
        {
            // Always four decimals in invariant culture. For example, 3.14159 is written as
            // "3.1416" and 2 as "2.0000"; digits past the fourth are rounded away.
            double t = (double)value;                                    
            return BrametraPropertyDefinition.SaveToXml(this.Name, t.ToString("0.0000", CultureInfo.InvariantCulture));
        }
    }
}
