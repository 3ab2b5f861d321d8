using System;
using System.Globalization;

namespace Brametra.DataAccess.Common.ConversionAlgorithms
{
    /// <summary>
    /// Reads the VEVENT of an iCalendar into a new appointment item; the reverse of
    /// AppointmentObjectToiCalendar. Only the properties that converter writes are read.
    /// </summary>
    class iCalendarToAppointmentObject
    {
        BrametraItem item_;
        iCalendarReader.ComponentReader cr_ = new iCalendarReader.ComponentReader();

        public BrametraItem Convert(BrametraDataService dataService, string iCalendar)
        {
            // Clearing state first lets one instance convert several calendars in turn.
            cr_.Clear();
            cr_.Read(iCalendar);

            iCalendarReader.ComponentReader vevent;
            if (!cr_.Components.TryGetValue("VEVENT", out vevent))
            {
                throw new ArgumentException("Cannot convert the text. The calendar has no VEVENT.");
            }

            // A null item from CreateItem is returned as is, with no properties set.
            item_ = dataService.CreateItem("IPM.Appointment");
            if (item_ != null) { SetItemProperties(vevent); }
            return item_;
        }

        private void SetItemProperties(iCalendarReader.ComponentReader vevent)
        {
            iCalendarReader.PropertyReader prop;

            if (vevent.Properties.TryGetValue("DESCRIPTION", out prop) && !String.IsNullOrEmpty(prop.Value))
            {
                item_.Body.PlainText = prop.Value;
            }
            if (vevent.Properties.TryGetValue("SUMMARY", out prop))
            {
                item_.SetProperty(BrametraItemSchema.Subject, prop.Value);
            }
            if (vevent.Properties.TryGetValue("LOCATION", out prop))
            {
                item_.SetProperty(BrametraAppointmentSchema.Location, prop.Value);
            }

            // An event whose start is a date without a time lasts all day.
            bool isAllDayEvent = false;
            if (vevent.Properties.TryGetValue("DTSTART", out prop))
            {
                isAllDayEvent = IsDateValue(prop);
                item_.SetProperty(BrametraAppointmentSchema.Start, ParseDateTimeProperty(prop));
            }
            if (vevent.Properties.TryGetValue("DTEND", out prop))
            {
                item_.SetProperty(BrametraAppointmentSchema.End, ParseDateTimeProperty(prop));
            }
            item_.SetProperty(BrametraAppointmentSchema.IsAllDayEvent, isAllDayEvent);

            if (vevent.Properties.TryGetValue("CLASS", out prop))
            {
                ParseProperty_CLASS(prop.Value);
            }

            // X-MICROSOFT-CDO-IMPORTANCE is read after PRIORITY, so it wins when both are present.
            if (vevent.Properties.TryGetValue("PRIORITY", out prop))
            {
                ParseProperty_PRIORITY(prop.Value);
            }
            if (vevent.Properties.TryGetValue("X-MICROSOFT-CDO-IMPORTANCE", out prop))
            {
                ParseProperty_X_MICROSOFT_CDO_IMPORTANCE(prop.Value);
            }

            // X-MICROSOFT-CDO-BUSYSTATUS names the status; TRANSP only tells free from busy.
            if (vevent.Properties.TryGetValue("X-MICROSOFT-CDO-BUSYSTATUS", out prop))
            {
                ParseProperty_X_MICROSOFT_CDO_BUSYSTATUS(prop.Value);
            }
            else if (vevent.Properties.TryGetValue("TRANSP", out prop))
            {
                ParseProperty_TRANSP(prop.Value);
            }

            iCalendarReader.ComponentReader valarm;
            if (vevent.Components.TryGetValue("VALARM", out valarm))
            {
                item_.SetProperty(BrametraItemSchema.IsReminderSet, true);
                if (valarm.Properties.TryGetValue("TRIGGER", out prop))
                {
                    ParseProperty_TRIGGER(prop.Value);
                }
            }
            else
            {
                item_.SetProperty(BrametraItemSchema.IsReminderSet, false);
            }
        }

        private bool IsDateValue(iCalendarReader.PropertyReader prop)
        {
            iCalendarReader.ParameterReader value;
            return prop.Parameters.TryGetValue("VALUE", out value) && value.Value.ToUpper() == "DATE";
        }

        /// <summary>
        /// Reads a DATE (yyyyMMdd), a UTC DATE-TIME (yyyyMMddTHHmmssZ) or a DATE-TIME with a TZID.
        /// A time with a TZID is local time of that zone: the zone's standard offset (TZOFFSETTO of
        /// its STANDARD part) is taken off to give UTC. A time with an unknown zone, or with none,
        /// is kept as it is.
        /// </summary>
        private DateTime ParseDateTimeProperty(iCalendarReader.PropertyReader prop)
        {
            string value = prop.Value.Trim();
            if (IsDateValue(prop) || value.Length == 8)
            {
                return DateTime.ParseExact(value, "yyyyMMdd", CultureInfo.InvariantCulture);
            }
            if (value.EndsWith("Z"))
            {
                return DateTime.ParseExact(value, "yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture,
                    DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
            }

            DateTime dateTime = DateTime.ParseExact(value, "yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture);
            iCalendarReader.ParameterReader tzid;
            int? offsetInMinutes = null;
            if (prop.Parameters.TryGetValue("TZID", out tzid))
            {
                offsetInMinutes = FindStandardOffset(tzid.Value);
            }
            if (offsetInMinutes.HasValue)
            {
                return DateTime.SpecifyKind(dateTime.AddMinutes(-offsetInMinutes.Value), DateTimeKind.Utc);
            }
            return dateTime;
        }

        /// <summary>
        /// The standard offset, in minutes east of UTC, of the VTIMEZONE with the given TZID, or
        /// null when the calendar has no such zone.
        /// </summary>
        private int? FindStandardOffset(string tzid)
        {
            iCalendarReader.ComponentReader vtimezone;
            iCalendarReader.PropertyReader prop;
            if (!cr_.Components.TryGetValue("VTIMEZONE", out vtimezone)
                || !vtimezone.Properties.TryGetValue("TZID", out prop)
                || String.Compare(prop.Value, tzid, StringComparison.OrdinalIgnoreCase) != 0)
            {
                return null;
            }

            iCalendarReader.ComponentReader standard;
            if (!vtimezone.Components.TryGetValue("STANDARD", out standard)
                || !standard.Properties.TryGetValue("TZOFFSETTO", out prop))
            {
                return null;
            }

            // "+0900" gives 540 and "-0500" gives -300.
            string offset = prop.Value.Trim();
            int minutes = int.Parse(offset.Substring(1, 2)) * 60 + int.Parse(offset.Substring(3, 2));
            return offset[0] == '-' ? -minutes : minutes;
        }

        private void ParseProperty_CLASS(string value)
        {
            switch (value.ToUpper())
            {
                case "PUBLIC":
                    item_.SetProperty(BrametraItemSchema.Sensitivity, BrametraSensitivity.Normal);
                    break;
                case "X-PERSONAL":
                    item_.SetProperty(BrametraItemSchema.Sensitivity, BrametraSensitivity.Personal);
                    break;
                case "PRIVATE":
                    item_.SetProperty(BrametraItemSchema.Sensitivity, BrametraSensitivity.Private);
                    break;
                case "CONFIDENTIAL":
                    item_.SetProperty(BrametraItemSchema.Sensitivity, BrametraSensitivity.Confidential);
                    break;
            }
        }

        /// <summary>
        /// iCalendar priority: 1-4 high, 5 normal, 6-9 low; 0 (undefined) and text leave it unset.
        /// </summary>
        private void ParseProperty_PRIORITY(string value)
        {
            int priority;
            if (!int.TryParse(value, out priority) || priority < 1 || priority > 9)
            {
                return;
            }
            if (priority < 5)
            {
                item_.SetProperty(BrametraItemSchema.Importance, BrametraImportance.High);
            }
            else if (priority == 5)
            {
                item_.SetProperty(BrametraItemSchema.Importance, BrametraImportance.Normal);
            }
            else
            {
                item_.SetProperty(BrametraItemSchema.Importance, BrametraImportance.Low);
            }
        }

        /// <summary>
        /// 0 low, 1 normal, 2 high.
        /// </summary>
        private void ParseProperty_X_MICROSOFT_CDO_IMPORTANCE(string value)
        {
            switch (value.Trim())
            {
                case "0":
                    item_.SetProperty(BrametraItemSchema.Importance, BrametraImportance.Low);
                    break;
                case "1":
                    item_.SetProperty(BrametraItemSchema.Importance, BrametraImportance.Normal);
                    break;
                case "2":
                    item_.SetProperty(BrametraItemSchema.Importance, BrametraImportance.High);
                    break;
            }
        }

        private void ParseProperty_X_MICROSOFT_CDO_BUSYSTATUS(string value)
        {
            switch (value.ToUpper())
            {
                case "FREE":
                    item_.SetProperty(BrametraAppointmentSchema.BusyStatus, BrametraBusyStatus.olFree);
                    break;
                case "TENTATIVE":
                    item_.SetProperty(BrametraAppointmentSchema.BusyStatus, BrametraBusyStatus.olTentative);
                    break;
                case "BUSY":
                    item_.SetProperty(BrametraAppointmentSchema.BusyStatus, BrametraBusyStatus.olBusy);
                    break;
                case "OOF":
                    item_.SetProperty(BrametraAppointmentSchema.BusyStatus, BrametraBusyStatus.olOutOfOffice);
                    break;
            }
        }

        private void ParseProperty_TRANSP(string value)
        {
            switch (value.ToUpper())
            {
                case "TRANSPARENT":
                    item_.SetProperty(BrametraAppointmentSchema.BusyStatus, BrametraBusyStatus.olFree);
                    break;
                case "OPAQUE":
                    item_.SetProperty(BrametraAppointmentSchema.BusyStatus, BrametraBusyStatus.olBusy);
                    break;
            }
        }

        /// <summary>
        /// A trigger before the start, such as "-PT15M", "-PT1H" or "-P1D", gives the minutes
        /// before the start; other triggers leave them unset.
        /// </summary>
        private void ParseProperty_TRIGGER(string value)
        {
            try
            {
                TimeSpan before = System.Xml.XmlConvert.ToTimeSpan(value.Trim());
                if (before <= TimeSpan.Zero)
                {
                    item_.SetProperty(BrametraItemSchema.ReminderMinutesBeforeStart, (int)(-before.TotalMinutes));
                }
            }
            catch (FormatException)
            {
            }
        }
    }
}
