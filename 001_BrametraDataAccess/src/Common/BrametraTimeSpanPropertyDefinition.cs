/*
 * Writes a TimeSpan property as its total minutes in invariant-culture text, e.g. 1h30m becomes
 * "90" and 90 seconds becomes "1.5".
 */
using System;
using System.Globalization;
using System.Text;

namespace Brametra.DataAccess.Common
{
    internal class BrametraTimeSpanPropertyDefinition : BrametraGenericPropertyDefinition<TimeSpan>
    {
        internal BrametraTimeSpanPropertyDefinition(string name)
            : base(name)
        {
        }

        internal override string SaveToXml(object value)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<");
            sb.Append(this.Name);
            sb.Append(">");
            // Any value that is not a TimeSpan, including null, produces an empty element.
            if (value is TimeSpan)
            {
                sb.Append(((TimeSpan)value).TotalMinutes.ToString(CultureInfo.InvariantCulture));
            }
            sb.Append("</");
            sb.Append(this.Name);
            sb.Append(">");
            return sb.ToString();
        }
    }
}
