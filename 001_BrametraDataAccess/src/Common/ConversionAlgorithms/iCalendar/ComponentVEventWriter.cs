/*
 * Turns one appointment into the text of an iCalendar VEVENT, with a nested VALARM when a reminder
 * applies. Convert stores the appointment in a field, then calls each AddProperty method in a
 * fixed order; every line goes through the base class's AddContentLine, which folds it and appends
 * it to one shared buffer, and ToString returns that buffer. While writing DTSTART and DTEND, the
 * writer also records the time zone definitions it referred to, so they can be read from
 * UsedTimezones once Convert has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Brametra.DataAccess.Common.ConversionAlgorithms.iCalendar
{
    internal class ComponentVEventWriter : ComponentWriter
    {
        private const string VEVENT = "VEVENT";
        private const string VALARM = "VALARM";

        /// <summary>
        /// Set by Convert and read by every AddProperty method, so those methods are only valid
        /// after Convert has assigned it.
        /// </summary>
        private IBrametraAppointment appointment_;

        /// <summary>
        /// Gets one entry per zoned DTSTART or DTEND. The same definition is added twice when start
        /// and end share a zone, and all-day events add nothing.
        /// </summary>
        private List<BrametraTimeZoneDefinition> usedTimezones_ = new List<BrametraTimeZoneDefinition>();

        internal IEnumerable<BrametraTimeZoneDefinition> UsedTimezones() { return usedTimezones_; }

        /// <summary>
        /// Text builds up in the base buffer, so the returned string holds everything this instance
        /// has written, not just this appointment. A Start or End without a value throws when its
        /// date line is written.
        /// </summary>
        internal string Convert(IBrametraAppointment appointment)
        {
            appointment_ = appointment;

            BeginComponent(VEVENT);
            AddProperty_DESCRIPTION();
            AddProperty_SUMMARY();
            AddProperty_DTSTART();
            AddProperty_DTEND();
            AddProperty_CLASS();
            AddProperty_LOCATION();
            AddProperty_PRIORITY();

            AddProperty_TRANSP();

            AddProperty_X_MICROSOFT_CDO_BUSYSTATUS();
            AddProperty_X_MICROSOFT_CDO_IMPORTANCE();

            // Called before EndComponent so that the VALARM block sits inside the VEVENT.
            AddComponent_VALARM();
            EndComponent(VEVENT);

            return ToString();
        }

        // Common Properties
        private void AddProperty_DESCRIPTION()
        {
            BrametraMessageBody body = appointment_.Body;

            // The line is built by hand and passed whole to AddContentLine. Its newlines become
            // literal "\n" there, and lines longer than 75 characters are folded.
            StringBuilder description = new StringBuilder();
            description.Append("DESCRIPTION:");
            // PlainText wins. The compressed RTF is converted only when PlainText is null or
            // empty. With neither, a bare "DESCRIPTION:" line is still written.
            if (String.IsNullOrEmpty(body.PlainText))
            {
                if (body.RtfCompressed != null)
                {
                    string text = body.ConvertRtfCompressedToPlainText();
                    description.Append(text);
                }
            }
            else
            {
                description.Append(body.PlainText);
            }
            AddContentLine(description.ToString());
        }

        private void AddProperty_SUMMARY()
        {
            try
            {
                // If reading Subject throws, no SUMMARY line is written and the rest of the event
                // is still produced.
                AddContentLine("SUMMARY", appointment_.Subject);
            }
            catch
            {
                // Ignore if failed to convert subject.
            }
        }

        private void AddProperty_DTSTART()
        {
            // All-day events, and events without a start zone, get a date-only value such as
            // "DTSTART;VALUE=DATE:20131210". Otherwise the value is written with TZID and shifted
            // by the zone's last rule.
            if (appointment_.IsAllDayEvent || appointment_.StartTimeZone == null)
            {
                AddDateProperty("DTSTART", appointment_.Start.Value);
            }
            else
            {
                usedTimezones_.Add(appointment_.StartTimeZone);
                AddDateTimeProperty("DTSTART", appointment_.StartTimeZone, appointment_.Start.Value);
            }
        }

        private void AddProperty_DTEND()
        {
            // Same rule as DTSTART but using EndTimeZone, which can differ from StartTimeZone.
            if (appointment_.IsAllDayEvent || appointment_.EndTimeZone == null)
            {
                AddDateProperty("DTEND", appointment_.End.Value);
            }
            else
            {
                usedTimezones_.Add(appointment_.EndTimeZone);
                AddDateTimeProperty("DTEND", appointment_.EndTimeZone, appointment_.End.Value);
            }
        }

        private void AddProperty_CLASS()
        {
            BrametraSensitivity? sensitivity = appointment_.Sensitivity;
            if (!sensitivity.HasValue)
            {
                return;
            }
            // Sensitivity values other than these four write no CLASS line.
            switch (sensitivity.Value)
            {
                case BrametraSensitivity.Normal:
                    AddContentLine("CLASS", "PUBLIC");
                    break;
                case BrametraSensitivity.Personal:
                    AddContentLine("CLASS", "X-PERSONAL");
                    break;
                case BrametraSensitivity.Private:
                    AddContentLine("CLASS", "PRIVATE");
                    break;
                case BrametraSensitivity.Confidential:
                    AddContentLine("CLASS", "CONFIDENTIAL");
                    break;
            }
        }

        private void AddProperty_LOCATION()
        {
            // A null Location appends nothing to the StringBuilder, so an empty "LOCATION:" line
            // is written.
            AddContentLine("LOCATION", appointment_.Location);
        }

        private void AddProperty_PRIORITY()
        {
            BrametraImportance? importance = appointment_.Importance;
            if (!importance.HasValue)
            {
                return;
            }
            // Maps onto the iCalendar scale, where 1 is highest and 9 lowest. An unlisted value
            // writes nothing.
            switch (importance.Value)
            {
                case BrametraImportance.Low:
                    AddContentLine("PRIORITY", "9");
                    break;
                case BrametraImportance.Normal:
                    AddContentLine("PRIORITY", "5");
                    break;
                case BrametraImportance.High:
                    AddContentLine("PRIORITY", "1");
                    break;
            }                
        }

        private void AddProperty_TRANSP()
        {
            // Free and WorkingElsewhere leave the time transparent, while Tentative, Busy and
            // OutOfOffice block it. Any other status writes no TRANSP line.
            switch (appointment_.BusyStatus)
            {
                case BrametraBusyStatus.olFree:
                    AddContentLine("TRANSP", "TRANSPARENT");
                    break;
                case BrametraBusyStatus.olTentative:
                    AddContentLine("TRANSP", "OPAQUE");
                    break;
                case BrametraBusyStatus.olBusy:
                    AddContentLine("TRANSP", "OPAQUE");
                    break;
                case BrametraBusyStatus.olOutOfOffice:
                    AddContentLine("TRANSP", "OPAQUE");
                    break;
                case BrametraBusyStatus.olWorkingElsewhere:
                    AddContentLine("TRANSP", "TRANSPARENT");
                    break;
            }
        }

        private void AddProperty_X_MICROSOFT_CDO_BUSYSTATUS()
        {
            // WorkingElsewhere has no case here, so it gets TRANSP:TRANSPARENT but no busy-status
            // line.
            switch (appointment_.BusyStatus)
            {
                case BrametraBusyStatus.olFree:
                    AddContentLine("X-MICROSOFT-CDO-BUSYSTATUS", "FREE");
                    break;
                case BrametraBusyStatus.olTentative:
                    AddContentLine("X-MICROSOFT-CDO-BUSYSTATUS", "TENTATIVE");
                    break;
                case BrametraBusyStatus.olBusy:
                    AddContentLine("X-MICROSOFT-CDO-BUSYSTATUS", "BUSY");
                    break;
                case BrametraBusyStatus.olOutOfOffice:
                    AddContentLine("X-MICROSOFT-CDO-BUSYSTATUS", "OOF");
                    break;
            }
        }

        private void AddProperty_X_MICROSOFT_CDO_IMPORTANCE()
        {
            // This writes the raw enum number. Like PRIORITY, it writes nothing when Importance
            // has no value.
            if (!appointment_.Importance.HasValue)
            {
                return;
            }
            // Example: an Importance whose enum value is 2 is written as
            // "X-MICROSOFT-CDO-IMPORTANCE:2".
            AddContentLine("X-MICROSOFT-CDO-IMPORTANCE", ((int)appointment_.Importance.Value).ToString());
        }

        // 予定の「リマインダーを表示する」がfalseの場合はVALARMを出力しない. ONならTRIGGERの値は「開始時刻の何分前」という形で決定する.
        private void AddComponent_VALARM()
        {
            // A null IsReminderSet is not false, so the alarm is still written when the minutes
            // are known; without them there is no TRIGGER to write. Example: 15 gives "-PT15M".
            if (appointment_.IsReminderSet == false || !appointment_.ReminderMinutesBeforeStart.HasValue)
            {
                return;
            }
            // The alarm is written with a fixed DESCRIPTION and DISPLAY action. Only TRIGGER
            // varies.
            BeginComponent(VALARM);
            AddContentLine("DESCRIPTION", "REMINDER");
            AddContentLine("ACTION", "DISPLAY");
            AddContentLine("TRIGGER", String.Format("-PT{0}M", appointment_.ReminderMinutesBeforeStart.Value));
            EndComponent(VALARM);
        }
    }
}
