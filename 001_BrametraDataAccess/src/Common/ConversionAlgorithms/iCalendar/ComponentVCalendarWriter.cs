using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Brametra.DataAccess.Common.ConversionAlgorithms.iCalendar
{
    /// <summary>
    /// Collects items and writes one VCALENDAR containing each distinct VTIMEZONE once, followed by
    /// all VEVENTs.
    /// </summary>
    internal class ComponentVCalendarWriter : ComponentWriter
    {
        private const string PRODID = "ScramConverter 1.0";
        private const string VCALENDAR = "VCALENDAR";

        // Items to be converted.
        private List<IBrametraItem> items_ = new List<IBrametraItem>();

        // GUID of added timezone defs.
        private HashSet<string> addedVTimezones_ = new HashSet<string>();

        public void Add(IBrametraItem item)
        {
            items_.Add(item);
        }

        public string Convert()
        {
            // VCALENDAR
            BeginComponent(VCALENDAR);
            AddProperty_PRODID();
            AddProperty_VERSION();
            AddProperty_METHOD();

            StringBuilder vtimezoneBuilder = new StringBuilder();
            StringBuilder veventBuilder = new StringBuilder();

            // Items that are not appointments throw NotImplementedException, which aborts the
            // whole conversion.
            foreach (IBrametraItem item in items_)
            {
                ComponentVEventWriter w = new ComponentVEventWriter();

                IBrametraAppointment appointment = item as IBrametraAppointment;
                if (appointment != null)
                {
                    veventBuilder.Append(w.Convert(appointment));
                }
                else
                {
                    throw new NotImplementedException(); // Maybe contact item.
                }

                // Add VTIMEZONE of all used timezones.
                foreach (BrametraTimeZoneDefinition tz in w.UsedTimezones())
                {
                    // Time zones are de-duplicated by KeyName without regard to case. The set
                    // persists across Convert calls on the same instance.
                    string tzid = tz.KeyName.ToUpper();

                    // Add new time zone definition only.
                    if (!addedVTimezones_.Contains(tzid))
                    {
                        ComponentVTimezoneWriter vtimezoneWriter = new ComponentVTimezoneWriter();
                        vtimezoneBuilder.Append(vtimezoneWriter.Convert(tz));
                        addedVTimezones_.Add(tzid);
                    }
                }
            }

            // All VTIMEZONE blocks are written before the events that reference them by TZID.
            AddContent(vtimezoneBuilder.ToString());
            AddContent(veventBuilder.ToString());

            EndComponent(VCALENDAR);
            return ToString();
        }

        private void AddProperty_PRODID()
        {
            AddContentLine("PRODID", PRODID);
        }

        private void AddProperty_VERSION()
        {
            AddContentLine("VERSION", "2.0");
        }

        private void AddProperty_METHOD()
        {
            AddContentLine("METHOD", "PUBLISH");
        }
    }
}
