using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Brametra.DataAccess.Common.ConversionAlgorithms.iCalendar
{
    /// <summary>
    /// Emits the STANDARD sub-component of a VTIMEZONE. Offsets are those of the last rule, the
    /// one in force from its year on; a definition without rules gets none.
    /// </summary>
    internal class ComponentStandardWriter : ComponentWriter
    {
        private const string STANDARD = "STANDARD";

        /// <summary>
        /// Exchangeの時間帯情報をiCalendarのVTIMEZONEコンポーネントのSTANDARDコンポーネント向けに変換する.
        /// </summary>
        /// <param name="tz">Exchangeの時間帯情報.</param>
        /// <returns>STANDARDコンポーネント.</returns>
        internal string Convert(BrametraTimeZoneDefinition tz)
        {
            List<TZRule> tzRules = tz.TZRules;

            BeginComponent(STANDARD);
            AddProperty_DTSTART(); // Fixed value.
            if (tzRules.Count > 0)
            {
                // Bias values are in minutes with the sign opposite to UTC offset. FormatOffset
                // flips it back.
                TZRule tzRule = tzRules[tzRules.Count - 1];
                AddProperty_TZOFFSETFROM(tzRule.lBias + tzRule.lDaylightBias);
                AddProperty_TZOFFSETTO(tzRule.lBias + tzRule.lStandardBias);
            }
            EndComponent(STANDARD);
            return ToString();
        }

        // Common Properties

        /// <summary>
        /// Add DTSTART:16010101T000000 property.
        /// </summary>
        private void AddProperty_DTSTART()
        {
            AddContentLine("DTSTART", "16010101T000000");
        }

        private void AddProperty_TZOFFSETFROM(int offsetInMinutes)
        {
            AddContentLine("TZOFFSETFROM", FormatOffset(offsetInMinutes));
        }

        private void AddProperty_TZOFFSETTO(int offsetInMinutes)
        {
            AddContentLine("TZOFFSETTO", FormatOffset(offsetInMinutes));
        }

        /// <summary>
        /// A positive bias maps to a negative UTC offset. Example: -540 becomes "+0900", and 300
        /// becomes "-0500". Zero gives "+0000".
        /// </summary>
        private string FormatOffset(int offsetInMinutes)
        {
            StringBuilder valueBuilder = new StringBuilder();
            valueBuilder.Append(offsetInMinutes > 0 ? "-" : "+");
            offsetInMinutes = Math.Abs(offsetInMinutes);
            valueBuilder.AppendFormat("{0:D2}", offsetInMinutes / 60);
            valueBuilder.AppendFormat("{0:D2}", offsetInMinutes % 60);
            return valueBuilder.ToString();
        }
    }
}
