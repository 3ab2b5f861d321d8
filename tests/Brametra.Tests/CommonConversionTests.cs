using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

using Brametra.DataAccess.Common;
using Brametra.DataAccess.Common.ConversionAlgorithms;
using Brametra.DataAccess.IMAP;
using Brametra.DataAccess.LocalFS;
using Brametra.DataAccess.LocalFS.Maildir;
using Xunit;

namespace Brametra.Tests
{
    /// <summary>
    /// Contacts and appointments leave through the Maildir / IMAP writers (ContactTovCard,
    /// AppointmentObjectToiCalendar) and come back through the readers the Maildir connector
    /// uses (vCardToContact, iCalendarToAppointmentObject), each item made by its data service.
    /// </summary>
    public class CommonConversionTests : IDisposable
    {
        readonly string dir_ = TestEnvironment.NewTempDir("common-conv");
        readonly ImapDataService imap_ = new ImapDataService(new ImapConfig());
        readonly MaildirDataService maildir_;

        public CommonConversionTests()
        {
            maildir_ = new MaildirDataService(new MaildirConfig(dir_));
        }

        public void Dispose()
        {
            Directory.Delete(dir_, true);
        }

        static object Get(BrametraItem item, BrametraPropertyDefinition definition)
        {
            return item.PropertyBag.Contains(definition) ? item.GetProperty(definition) : null;
        }

        [Fact]
        public void ContactRoundTripsThroughVCard()
        {
            var values = new Dictionary<BrametraPropertyDefinition, string>
            {
                { BrametraContactSchema.Surname, "Smith" },
                { BrametraContactSchema.GivenName, "Anna" },
                { BrametraContactSchema.MiddleName, "B." },
                { BrametraContactSchema.DisplayNamePrefix, "Dr" },
                { BrametraContactSchema.Generation, "Jr" },
                { BrametraContactSchema.DisplayName, "Anna Smith" },
                { BrametraContactSchema.NickName, "Annie" },
                { BrametraContactSchema.CompanyName, "Acme" },
                { BrametraContactSchema.Department, "Sales" },
                { BrametraContactSchema.JobTitle, "Manager" },
                { BrametraContactSchema.BusinessPhone, "+1 111" },
                { BrametraContactSchema.BusinessPhone2, "+1 112" },
                { BrametraContactSchema.HomePhone, "+1 221" },
                { BrametraContactSchema.HomePhone2, "+1 222" },
                { BrametraContactSchema.MobilePhone, "+1 333" },
                { BrametraContactSchema.CarPhone, "+1 444" },
                { BrametraContactSchema.OtherTelephone, "+1 555" },
                { BrametraContactSchema.Pager, "+1 666" },
                { BrametraContactSchema.BusinessFax, "+1 777" },
                { BrametraContactSchema.HomeFax, "+1 888" },
                { BrametraContactSchema.Isdn, "+1 999" },
                { BrametraContactSchema.PrimaryPhone, "+1 000" },
                { BrametraContactSchema.AssistantPhone, "+2 111" },
                { BrametraContactSchema.CompanyMainPhone, "+2 222" },
                { BrametraContactSchema.Callback, "+2 333" },
                { BrametraContactSchema.RadioPhone, "+2 444" },
                { BrametraContactSchema.TtyTddPhone, "+2 555" },
                { BrametraContactSchema.BusinessAddressStreet, "1 Work St" },
                { BrametraContactSchema.BusinessAddressCity, "Worktown" },
                { BrametraContactSchema.BusinessAddressState, "WS" },
                { BrametraContactSchema.BusinessAddressPostalCode, "11111" },
                { BrametraContactSchema.BusinessAddressCountryOrRegion, "Workland" },
                { BrametraContactSchema.HomeAddressStreet, "2 Home Rd" },
                { BrametraContactSchema.HomeAddressCity, "Hometown" },
                { BrametraContactSchema.OtherAddressStreet, "3 Other Ave" },
                { BrametraContactSchema.OtherAddressCity, "Otherville" },
                { BrametraContactSchema.BusinessHomePage, "http://acme.example" },
                { BrametraContactSchema.Profession, "Engineer" },
                { BrametraContactSchema.Email1EmailAddress, "anna@acme.example" },
                { BrametraContactSchema.Email2EmailAddress, "anna@home.example" },
                { BrametraContactSchema.Email3EmailAddress, "anna@other.example" },
                { BrametraContactSchema.Telex, "TLX 42" },
                { BrametraContactSchema.InstantMessagingAddress, "anna@im.example" },
                { BrametraContactSchema.Manager, "Bob" },
                { BrametraContactSchema.AssistantName, "Carol" },
                { BrametraContactSchema.SpouseName, "Dave" },
            };
            BrametraItem contact = imap_.CreateItem("IPM.Contact");
            foreach (var pair in values)
            {
                contact.SetProperty(pair.Key, pair.Value);
            }
            contact.SetProperty(BrametraContactSchema.Birthday, new DateTime(1980, 3, 7));
            contact.SetProperty(BrametraContactSchema.WeddingAnniversary, new DateTime(2005, 6, 1));
            contact.Body.PlainText = "Line one\r\nLine two";
            byte[] photo = Enumerable.Range(0, 200).Select(i => (byte)i).ToArray();
            // The photo arrives as the source's flagged attachment, as the EWS connector reads it.
            contact.Attachments.AddAttachment(new BrametraFileAttachment(contact) { Name = "ContactPicture.jpg", Content = photo, IsContactPhoto = true });

            string vcard = new MaildirItemToStringConverter().Convert(contact);
            BrametraItem read = new vCardToContact().Convert(maildir_, vcard);

            Assert.StartsWith("BEGIN:VCARD\r\nVERSION:3.0\r\n", vcard);
            Assert.EndsWith("END:VCARD\r\n", vcard);
            Assert.Equal("IPM.Contact", read.ItemClass);
            foreach (var pair in values)
            {
                Assert.True(pair.Value == (string)Get(read, pair.Key), pair.Key.Name + ": " + Get(read, pair.Key));
            }
            Assert.Equal(new DateTime(1980, 3, 7), Get(read, BrametraContactSchema.Birthday));
            Assert.Equal(new DateTime(2005, 6, 1), Get(read, BrametraContactSchema.WeddingAnniversary));
            Assert.Equal("Line one\r\nLine two", read.Body.PlainText);
            BrametraFileAttachment picture = Assert.IsType<BrametraFileAttachment>(Assert.Single(read.Attachments));
            Assert.Equal(photo, picture.Content);
        }

        [Theory]
        // Repeated lines fill the next free slot instead of overwriting the first.
        [InlineData("TEL;TYPE=work,voice:1\r\nTEL;TYPE=work,voice:2\r\n", "BusinessPhone=1|BusinessPhone2=2")]
        [InlineData("TEL;TYPE=home:1\r\nTEL;TYPE=HOME:2\r\nTEL;TYPE=home,fax:3\r\n", "HomePhone=1|HomePhone2=2|HomeFax=3")]
        [InlineData("TEL:1\r\nTEL;TYPE=voice:2\r\n", "OtherTelephone=1")]
        [InlineData("EMAIL:a@x\r\nEMAIL;TYPE=INTERNET:b@x\r\nEMAIL;TYPE=internet:c@x\r\nEMAIL:d@x\r\n", "Email1EmailAddress=a@x|Email2EmailAddress=b@x|Email3EmailAddress=c@x")]
        // The first home and work ADR wins; an ADR without TYPE is a work address.
        [InlineData("ADR:;;s1;c1;;;\r\nADR;TYPE=work:;;s2;c2;;;\r\nADR;TYPE=home:;;s3;c3;r3;p3;n3\r\n",
            "BusinessAddressStreet=s1|BusinessAddressCity=c1|HomeAddressStreet=s3|HomeAddressCity=c3|HomeAddressState=r3|HomeAddressPostalCode=p3|HomeAddressCountryOrRegion=n3")]
        // A date is read in the basic or the dashed form.
        [InlineData("BDAY:1980-03-07\r\nFN:Eve\r\n", "Birthday=03/07/1980 00:00:00|DisplayName=Eve")]
        // As vCard 3.0 exporters write: a blank line, a group prefix, and EMAIL typed home, work or pref.
        [InlineData("FN:Eve\r\n\r\nitem1.EMAIL;TYPE=work:a@x\r\nEMAIL;TYPE=pref:b@x\r\n", "DisplayName=Eve|Email1EmailAddress=a@x|Email2EmailAddress=b@x")]
        // Folded lines are joined; escaped newlines become CRLF.
        [InlineData("FN:Ev\r\n e\r\nNOTE:a\\nb\r\n", "DisplayName=Eve|Body=a\r\nb")]
        // A picture that is not Base64 is left out, the rest is read.
        [InlineData("PHOTO;ENCODING=b;TYPE=JPEG:not*base64\r\nFN:Eve\r\n", "DisplayName=Eve")]
        public void VCardFieldsFillTheirSlots(string lines, string expected)
        {
            BrametraItem read = new vCardToContact().Convert(maildir_, "BEGIN:VCARD\r\nVERSION:3.0\r\n" + lines + "END:VCARD\r\n");

            var actual = read.PropertyBag.Properties
                .Where(p => p.Key != BrametraItemSchema.ItemClass && p.Key != BrametraItemSchema.Attachments
                    && !(p.Value is BrametraMessageBody && ((BrametraMessageBody)p.Value).PlainText == null))
                .Select(p => p.Key.Name + "=" + (p.Value is BrametraMessageBody ? ((BrametraMessageBody)p.Value).PlainText : Convert.ToString(p.Value, CultureInfo.InvariantCulture)))
                .OrderBy(s => s, StringComparer.Ordinal);
            Assert.Equal(expected.Split('|').OrderBy(s => s, StringComparer.Ordinal), actual);
        }

        [Theory]
        [InlineData("BEGIN:VCARD\r\nFN:x\r\nEND:VCALENDAR\r\n")]
        [InlineData("BEGIN:VCARD\r\nFN:x\r\n")]
        [InlineData("VCARD\r\nFN:x\r\nEND:VCARD\r\n")]
        public void MalformedVCardIsRefused(string text)
        {
            Assert.Throws<ArgumentException>(() => new vCardToContact().Convert(maildir_, text));
        }

        /// <summary>
        /// A TZ definition blob (MS-OXOCAL PidLidAppointmentTimeZoneDefinition) with one rule per bias.
        /// </summary>
        static BrametraTimeZoneDefinition TimeZone(string keyName, params int[] biases)
        {
            var blob = new List<byte> { 2, 1 };
            blob.AddRange(BitConverter.GetBytes((ushort)(6 + 2 * keyName.Length)));
            blob.AddRange(BitConverter.GetBytes((ushort)2));
            blob.AddRange(BitConverter.GetBytes((ushort)keyName.Length));
            blob.AddRange(Encoding.Unicode.GetBytes(keyName));
            blob.AddRange(BitConverter.GetBytes((ushort)biases.Length));
            foreach (int bias in biases)
            {
                byte[] rule = new byte[66];
                BitConverter.GetBytes(bias).CopyTo(rule, 22);
                BitConverter.GetBytes(-60).CopyTo(rule, 30);
                blob.AddRange(rule);
            }
            return new BrametraTimeZoneDefinition(blob.ToArray());
        }

        BrametraItem Appointment(string subject)
        {
            BrametraItem appointment = imap_.CreateItem("IPM.Appointment");
            appointment.SetProperty(BrametraItemSchema.Subject, subject);
            appointment.SetProperty(BrametraItemSchema.Importance, BrametraImportance.High);
            appointment.SetProperty(BrametraItemSchema.Sensitivity, BrametraSensitivity.Private);
            appointment.SetProperty(BrametraItemSchema.IsReminderSet, true);
            appointment.SetProperty(BrametraItemSchema.ReminderMinutesBeforeStart, 30);
            appointment.SetProperty(BrametraAppointmentSchema.Location, "Room 1");
            appointment.SetProperty(BrametraAppointmentSchema.BusyStatus, BrametraBusyStatus.olOutOfOffice);
            return appointment;
        }

        [Fact]
        public void AppointmentRoundTripsThroughICalendar()
        {
            BrametraItem appointment = Appointment("Planning; review");
            // An older rule first: the last one is in force.
            BrametraTimeZoneDefinition tokyo = TimeZone("Tokyo Standard Time", -480, -540);
            appointment.SetProperty(BrametraAppointmentSchema.StartTimeZone, tokyo);
            appointment.SetProperty(BrametraAppointmentSchema.EndTimeZone, tokyo);
            appointment.SetProperty(BrametraAppointmentSchema.Start, new DateTime(2024, 5, 10, 1, 30, 0, DateTimeKind.Utc));
            appointment.SetProperty(BrametraAppointmentSchema.End, new DateTime(2024, 5, 10, 2, 0, 0, DateTimeKind.Utc));
            appointment.Body.PlainText = "Agenda:\r\n" + new string('x', 120);

            string ics = new MaildirItemToStringConverter().Convert(appointment);
            BrametraItem read = new iCalendarToAppointmentObject().Convert(maildir_, ics);

            Assert.Contains("DTSTART;TZID=Tokyo Standard Time:20240510T103000\r\n", ics);
            Assert.Contains("TZOFFSETTO:+0900\r\n", ics);
            Assert.Equal(1, ics.Split(new[] { "BEGIN:VTIMEZONE" }, StringSplitOptions.None).Length - 1);
            Assert.Equal("IPM.Appointment", read.ItemClass);
            Assert.Equal("Planning; review", Get(read, BrametraItemSchema.Subject));
            Assert.Equal("Room 1", Get(read, BrametraAppointmentSchema.Location));
            Assert.Equal(new DateTime(2024, 5, 10, 1, 30, 0), Get(read, BrametraAppointmentSchema.Start));
            Assert.Equal(new DateTime(2024, 5, 10, 2, 0, 0), Get(read, BrametraAppointmentSchema.End));
            Assert.Equal(false, Get(read, BrametraAppointmentSchema.IsAllDayEvent));
            Assert.Equal(BrametraImportance.High, Get(read, BrametraItemSchema.Importance));
            Assert.Equal(BrametraSensitivity.Private, Get(read, BrametraItemSchema.Sensitivity));
            Assert.Equal(BrametraBusyStatus.olOutOfOffice, Get(read, BrametraAppointmentSchema.BusyStatus));
            Assert.Equal(true, Get(read, BrametraItemSchema.IsReminderSet));
            Assert.Equal(30, Get(read, BrametraItemSchema.ReminderMinutesBeforeStart));
            Assert.Equal("Agenda:\r\n" + new string('x', 120), read.Body.PlainText);
        }

        [Fact]
        public void AllDayAppointmentWithoutReminderKeepsItsDates()
        {
            BrametraItem appointment = Appointment("Holiday");
            appointment.SetProperty(BrametraAppointmentSchema.IsAllDayEvent, true);
            appointment.SetProperty(BrametraAppointmentSchema.Start, new DateTime(2024, 12, 24));
            appointment.SetProperty(BrametraAppointmentSchema.End, new DateTime(2024, 12, 26));
            appointment.SetProperty(BrametraItemSchema.IsReminderSet, false);
            appointment.SetProperty(BrametraItemSchema.Importance, BrametraImportance.Low);
            appointment.SetProperty(BrametraAppointmentSchema.BusyStatus, BrametraBusyStatus.olFree);

            string ics = new AppointmentObjectToiCalendar((IBrametraAppointment)appointment).Convert();
            BrametraItem read = new iCalendarToAppointmentObject().Convert(maildir_, ics);

            Assert.Contains("DTSTART;VALUE=DATE:20241224\r\n", ics);
            Assert.DoesNotContain("VALARM", ics);
            Assert.Equal(true, Get(read, BrametraAppointmentSchema.IsAllDayEvent));
            Assert.Equal(new DateTime(2024, 12, 24), Get(read, BrametraAppointmentSchema.Start));
            Assert.Equal(new DateTime(2024, 12, 26), Get(read, BrametraAppointmentSchema.End));
            Assert.Equal(false, Get(read, BrametraItemSchema.IsReminderSet));
            Assert.Equal(BrametraImportance.Low, Get(read, BrametraItemSchema.Importance));
            Assert.Equal(BrametraBusyStatus.olFree, Get(read, BrametraAppointmentSchema.BusyStatus));

            // A reminder without its minutes has no alarm to write.
            appointment.SetProperty(BrametraItemSchema.IsReminderSet, true);
            appointment.PropertyBag.Properties.Remove(BrametraItemSchema.ReminderMinutesBeforeStart);
            Assert.DoesNotContain("VALARM", new AppointmentObjectToiCalendar((IBrametraAppointment)appointment).Convert());
        }

        [Theory]
        // Text after the known cases: PRIORITY alone, TRANSP alone, a zone with a negative offset.
        [InlineData("PRIORITY:7\r\nTRANSP:TRANSPARENT\r\n", "Importance=Low|BusyStatus=olFree")]
        [InlineData("PRIORITY:2\r\nTRANSP:OPAQUE\r\nX-MICROSOFT-CDO-IMPORTANCE:1\r\n", "Importance=Normal|BusyStatus=olBusy")]
        // A blank line, a parameter with several quoted values, a fold that keeps the space after the fold char.
        [InlineData("\r\nSUMMARY;X-P=\"a\",\"b\":Team\r\n  meeting\r\n", "Subject=Team meeting")]
        // Bare LF line ends, as the component reader takes them.
        [InlineData("SUMMARY:Team\nPRIORITY:7\n", "Subject=Team|Importance=Low")]
        public void ICalendarImportanceAndBusyStatus(string lines, string expected)
        {
            string ics = "BEGIN:VCALENDAR\r\nBEGIN:VEVENT\r\nDTSTART:20240101T080000Z\r\n" + lines + "END:VEVENT\r\nEND:VCALENDAR\r\n";
            BrametraItem read = new iCalendarToAppointmentObject().Convert(maildir_, ics);

            foreach (string pair in expected.Split('|'))
            {
                string[] kv = pair.Split('=');
                Assert.Equal(kv[1], read.PropertyBag.Properties.Single(p => p.Key.Name == kv[0]).Value.ToString());
            }
            Assert.Equal(new DateTime(2024, 1, 1, 8, 0, 0), Get(read, BrametraAppointmentSchema.Start));
        }

        [Fact]
        public void ICalendarLocalTimeUsesItsZoneOffset()
        {
            string ics = "BEGIN:VCALENDAR\r\nBEGIN:VTIMEZONE\r\nTZID:Eastern\r\nBEGIN:STANDARD\r\nTZOFFSETTO:-0500\r\nEND:STANDARD\r\nEND:VTIMEZONE\r\n"
                + "BEGIN:VEVENT\r\nDTSTART;TZID=Eastern:20240105T090000\r\nDTEND;TZID=Other:20240105T100000\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n";
            BrametraItem read = new iCalendarToAppointmentObject().Convert(maildir_, ics);

            Assert.Equal(new DateTime(2024, 1, 5, 14, 0, 0), Get(read, BrametraAppointmentSchema.Start));
            // An unknown zone leaves the time as written.
            Assert.Equal(new DateTime(2024, 1, 5, 10, 0, 0), Get(read, BrametraAppointmentSchema.End));
        }

        [Fact]
        public void ICalendarWithoutEventIsRefused()
        {
            Assert.Throws<ArgumentException>(() => new iCalendarToAppointmentObject().Convert(maildir_, "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nEND:VCALENDAR\r\n"));
        }

        // [MS-OXRTFCP] sample: "{\rtf1 WXYZWXYZWXYZWXYZWXYZ}" compressed with a back reference
        // that overlaps the bytes it is writing.
        static readonly byte[] CompressedSample =
        {
            0x1a, 0x00, 0x00, 0x00, 0x1c, 0x00, 0x00, 0x00, 0x4c, 0x5a, 0x46, 0x75, 0xe2, 0xd4, 0x4b, 0x51,
            0x41, 0x00, 0x04, 0x20, 0x57, 0x58, 0x59, 0x5a, 0x0d, 0x6e, 0x7d, 0x01, 0x0e, 0xb0,
        };

        [Fact]
        public void CompressedRtfDecompresses()
        {
            byte[] rtf = MarkupConverter.RtfDecompressor.Decompress(CompressedSample, true);

            Assert.Equal("{\\rtf1 WXYZWXYZWXYZWXYZWXYZ}", Encoding.ASCII.GetString(rtf));
        }

        [Fact]
        public void CompressedRtfWithBadCrcOrTypeIsRefused()
        {
            byte[] badCrc = (byte[])CompressedSample.Clone();
            badCrc[12] ^= 0xFF;
            byte[] badType = (byte[])CompressedSample.Clone();
            badType[8] = (byte)'X';
            byte[] uncompressed = Encoding.ASCII.GetBytes("....\x06\0\0\0MELA\0\0\0\0{\\rtf}");
            BitConverter.GetBytes(uncompressed.Length - 4).CopyTo(uncompressed, 0);

            Assert.Throws<InvalidDataException>(() => MarkupConverter.RtfDecompressor.Decompress(badCrc, true));
            Assert.Equal("{\\rtf1 WXYZWXYZWXYZWXYZWXYZ}", Encoding.ASCII.GetString(MarkupConverter.RtfDecompressor.Decompress(badCrc, false)));
            Assert.Throws<InvalidDataException>(() => MarkupConverter.RtfDecompressor.Decompress(badType, false));
            Assert.Equal("{\\rtf}", Encoding.ASCII.GetString(MarkupConverter.RtfDecompressor.Decompress(uncompressed, true)));
        }
    }
}
