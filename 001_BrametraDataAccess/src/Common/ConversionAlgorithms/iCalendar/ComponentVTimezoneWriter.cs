using System;
using System.Text;

namespace Brametra.DataAccess.Common.ConversionAlgorithms.iCalendar
{
    /// <summary>
    /// Writes one VTIMEZONE whose TZID is the key name as written, with a single STANDARD
    /// sub-component.
    /// </summary>
    internal class ComponentVTimezoneWriter : ComponentWriter
    {
        private const string VTIMEZONE = "VTIMEZONE";

        private BrametraTimeZoneDefinition tz_;

        /// <summary>
        /// Exchangeの時間帯情報をiCalendarのVTIMEZONEコンポーネントに変換する.
        /// </summary>
        /// <param name="tz">Exchangeの時間帯情報.</param>
        /// <returns>VTIMEZONEコンポーネント.</returns>
        internal string Convert(BrametraTimeZoneDefinition tz)
        {
            tz_ = tz;

            BeginComponent(VTIMEZONE);
            AddProperty_TZID(tz.KeyName);
            AddComponent_STANDARD();
            EndComponent(VTIMEZONE);

            return ToString();
        }

        private void AddProperty_TZID(string tzid)
        {
            AddContentLine("TZID", tzid);
        }

        private void AddComponent_STANDARD()
        {
            ComponentStandardWriter writer = new ComponentStandardWriter();
            AddContent(writer.Convert(tz_));
        }
    }
}
