using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Brametra.DataAccess.Common.ConversionAlgorithms.iCalendar
{
    /// <summary>
    /// Base for the iCalendar writers. Output accumulates in one buffer, so each instance is meant
    /// to write one component.
    /// </summary>
    internal abstract class ComponentWriter
    {
        private StringBuilder component_ = new StringBuilder();

        public override string ToString()
        {
            return component_.ToString();
        }

        protected void AddContent(string content)
        {
            component_.Append(content);
        }

        protected void AddContentLine(string name, string value)
        {
            StringBuilder line = new StringBuilder();
            line.Append(name);
            line.Append(':');
            line.Append(value);

            AddContentLine(line.ToString());
        }

        /// <summary>
        /// CRs are removed and LFs escaped so a value never breaks the line. Only newlines are
        /// escaped; ';' ',' and '\' pass through unchanged.
        /// </summary>
        protected void AddContentLine(string line)
        {
            line = line.Replace("\r", "");
            line = line.Replace("\n", "\\n");

            // Folds by characters: the first chunk is 75, then each continuation is a space plus
            // 74. Example: 200 chars gives 75, 74 and 51. An empty line writes nothing, not even
            // CRLF.
            int head = 0;
            int length = Math.Min(75, line.Length - head);
            while (length > 0)
            {
                component_.Append(line.Substring(head, length));
                component_.Append("\r\n");
                head += length;
                length = Math.Min(74, line.Length - head);
                if (length > 0)
                {
                    component_.Append(" ");
                }
            }
        }

        protected void BeginComponent(string name)
        {
            AddContentLine("BEGIN", name);
        }

        protected void EndComponent(string name)
        {
            AddContentLine("END", name);
        }

        /// <summary>
        /// Add DTSTART;VALUE=DATE:20131210 / DTEND;VALUE=DATE:20131210 property.
        /// </summary>
        /// <param name="name">The name of this property.</param>
        /// <param name="dateTime">The start date of this event.</param>
        protected void AddDateProperty(string name, DateTime dateTime)
        {
            StringBuilder valueBuilder = new StringBuilder();
            valueBuilder.Append(name);
            valueBuilder.Append(";VALUE=DATE:");
            // Uses the current culture's calendar for the date digits.
            valueBuilder.Append(dateTime.ToString("yyyyMMdd"));

            AddContentLine(valueBuilder.ToString());
        }

        /// <summary>
        /// Add DTSTART;TZID=xxx:yyyymmddThhmmss / DTEND;TZID=xxx:yyyymmddThhmmss property.
        /// </summary>
        /// <param name="name">The name of this property.</param>
        /// <param name="timeZoneDefinition">The timezone of this this appointment.</param>
        /// <param name="dateTime">The start or end time of this event.</param>
        protected void AddDateTimeProperty(string name, BrametraTimeZoneDefinition timeZoneDefinition, DateTime dateTime)
        {
            StringBuilder valueBuilder = new StringBuilder();
            valueBuilder.Append(name);
            valueBuilder.Append(";TZID=");
            valueBuilder.Append(timeZoneDefinition.KeyName);
            valueBuilder.Append(':');
            List<TZRule> tzRules = timeZoneDefinition.TZRules;
            if (tzRules.Count > 0)
            {
                // The time is shifted by -(bias + standard bias) minutes of the last rule, the one
                // in force from its year on (rules are stored in ascending year order), as the
                // STANDARD part writes it. Example: bias -540 adds 540 minutes.
                TZRule tzRule = tzRules[tzRules.Count - 1];
                dateTime = dateTime.AddMinutes((-1 * (tzRule.lBias + tzRule.lStandardBias)));
            }
            valueBuilder.Append(dateTime.ToString("yyyyMMddTHHmmss"));

            AddContentLine(valueBuilder.ToString());
        }
    }
}
