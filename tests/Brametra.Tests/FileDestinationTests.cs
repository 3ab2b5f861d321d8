using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;

using Brametra.BusinessLogic;
using Brametra.DataAccess;
using Brametra.DataAccess.Common;
using Microsoft.Exchange.WebServices.Data;
using Xunit;

namespace Brametra.Tests
{
    /// <summary>
    /// The XML and CSV destinations, driven through their data service in the order MailCopier
    /// calls it, with items read from the EWS stand-in through the EWS data service as the
    /// program's source thread reads them.
    /// </summary>
    public class FileDestinationTests
    {
        /// <summary>
        /// Stores a mail with a file attachment and an attached mail, a contact and a calendar
        /// item in the mailbox, through the EWS API.
        /// </summary>
        internal static void SeedMailbox(string url, string smtp, string password)
        {
            ExchangeService service = TestEnvironment.EwsLogin(url, smtp, password);
            ExtendedPropertyDefinition sent = new ExtendedPropertyDefinition(0x0039, MapiPropertyType.SystemTime);

            EmailMessage report = new EmailMessage(service) { Subject = "Quarterly report", Body = new MessageBody(BodyType.Text, "numbers inside") };
            report.From = new EmailAddress("Bob", "bob@example.com");
            report.ToRecipients.Add(new EmailAddress("Alice", smtp));
            report.Attachments.AddFileAttachment("report.txt", Encoding.UTF8.GetBytes("Q1 figures"));
            report.Attachments.AddItemAttachment<EmailMessage>().Item.Subject = "Original mail";
            report.SetExtendedProperty(sent, new DateTime(2020, 5, 1, 10, 0, 0, DateTimeKind.Utc));
            report.Categories = new StringList(new[] { "R&D" });
            report.Save(WellKnownFolderName.Inbox);

            EmailMessage lunch = new EmailMessage(service) { Subject = "Lunch", Body = new MessageBody(BodyType.Text, "pizza?") };
            lunch.From = new EmailAddress("Carol", "carol@example.com");
            lunch.SetExtendedProperty(sent, new DateTime(2023, 6, 1, 10, 0, 0, DateTimeKind.Utc));
            lunch.Save(WellKnownFolderName.Inbox);

            new Contact(service) { GivenName = "Dan", Surname = "Smith", DisplayName = "Dan Smith", CompanyName = "Acme" }.Save(WellKnownFolderName.Contacts);
            new Appointment(service) { Subject = "Team meeting", Start = new DateTime(2024, 1, 2, 9, 0, 0), End = new DateTime(2024, 1, 2, 10, 0, 0) }.Save(WellKnownFolderName.Calendar);
        }

        /// <summary>
        /// Reads the seeded folders of the mailbox as the source thread does: FindItems, then
        /// BindToItems with first-class properties, then LoadAttachments.
        /// </summary>
        private static Dictionary<BrametraFolder, List<BrametraItem>> ReadSource(string url, string smtp, string password, BrametraLogger logger)
        {
            BrametraDataService source = DataServiceFactory.CreateDataService(new EwsConfig { Url = url, Username = smtp, Password = password, Version = "Exchange2013_SP1", WorkerThreadNumber = 1, ItemsPerRequest = 10, ItemsMaxTotalSize = 10 * 1024 * 1024, MaxAttachmentsPerRequest = 10, Timeout = 100000 });
            source.Logger = logger;
            source.OnSendProgressMessage = message => { };
            source.OnItemsDownloaded = count => { };
            source.OnAttachmentsDownloaded = count => { };
            source.OnReadingItemFailed = (ex, item, message) => { throw ex; };
            Assert.True(source.Connect());
            source.Open();
            source.SelectMailbox(source.FindMailboxes(new[] { new UserMailbox(smtp, smtp, "", "", "") }).Mailboxes[0]);
            BrametraFolder root = source.OpenMailbox().GetRootFolder();

            Dictionary<BrametraFolder, List<BrametraItem>> result = new Dictionary<BrametraFolder, List<BrametraItem>>();
            foreach (BrametraFolder folder in source.FindFolders(root.Id, new BrametraFolderView(100)).Folders)
            {
                if (folder.DisplayName != "Inbox" && folder.DisplayName != "Contacts" && folder.DisplayName != "Calendar")
                {
                    continue;
                }

                BrametraItemView view = new BrametraItemView(100) { PropertySet = new BrametraPropertySet(BrametraBasePropertySet.IdOnly, BrametraItemSchema.ItemClass, BrametraItemSchema.UniqueId, BrametraItemSchema.LastModifiedTime) };
                List<BrametraItem> items = source.BindToItems(source.FindItems(folder.Id, view).Items, new BrametraPropertySet(BrametraBasePropertySet.FirstClassProperties));
                source.LoadAttachments(items, new HashSet<BrametraItem>());
                result[folder] = items;
            }

            source.Close();
            return result;
        }

        /// <summary>
        /// The destination side of MailCopier.Copy: Open, the root folder, a folder found or
        /// created per source folder, its items listed, the items copied, Close.
        /// </summary>
        private static void WriteToDestination(BrametraConfig config, Dictionary<BrametraFolder, List<BrametraItem>> source, BrametraLogger logger)
        {
            BrametraDataService dest = DataServiceFactory.CreateDataService(config);
            dest.Logger = logger;
            Assert.True(dest.Open());
            BrametraFolder destRoot = dest.OpenMailbox().GetRootFolder();
            foreach (KeyValuePair<BrametraFolder, List<BrametraItem>> pair in source)
            {
                BrametraFolder destFolder = dest.FindFolders(destRoot.Id, new BrametraSearchFilter.IsEqualTo(BrametraFolderSchema.DisplayName, pair.Key.DisplayName), new BrametraFolderView(1)).Folders.FirstOrDefault()
                    ?? dest.CreateFolder(pair.Key.DisplayName, pair.Key.FolderClass, pair.Key.WellKnownFolderName, destRoot.Id);
                Assert.Empty(dest.FindItems(destFolder.Id, new BrametraItemView(100)).Items);
                dest.CopyItems(pair.Value, destFolder.Id);
            }

            dest.Close();
        }

        private static string NewSeededStore(string host, out string smtp)
        {
            smtp = "alice@" + host;
            string url = TestEnvironment.NewEwsStore(host, smtp + ":secret");
            SeedMailbox(url, smtp, "secret");
            return url;
        }

        [Fact]
        public void XmlWritesAFolderPerMailFolderAndAFilePerItem()
        {
            string smtp;
            string url = NewSeededStore("xml-dest.test", out smtp);
            string dir = TestEnvironment.NewTempDir("xml-dest");
            try
            {
                BrametraLogger logger = new BrametraLogger(1, "EWS", dir);
                WriteToDestination(new XmlConfig(Path.Combine(dir, "out")), ReadSource(url, smtp, "secret", logger), logger);

                string inbox = Path.Combine(dir, "out", "Inbox");
                string[] mails = Directory.GetFiles(inbox, "*.xml");
                Assert.Equal(2, mails.Length);
                string report = mails.Select(File.ReadAllText).Single(x => x.Contains("<Subject>Quarterly report</Subject>"));
                Assert.Contains("<Address>bob@example.com</Address>", report);
                Assert.Contains("<Name>report.txt</Name>", report);
                Assert.Contains("<Content>" + Convert.ToBase64String(Encoding.UTF8.GetBytes("Q1 figures")) + "</Content>", report);
                Assert.Contains("<Subject>Original mail</Subject>", report);
                Assert.Contains("<String>R&amp;D</String>", report);

                Assert.Contains("<Surname>Smith</Surname>", File.ReadAllText(Directory.GetFiles(Path.Combine(dir, "out", "Contacts"), "*.xml").Single()));
                string meeting = File.ReadAllText(Directory.GetFiles(Path.Combine(dir, "out", "Calendar"), "*.xml").Single());
                Assert.Contains("<Subject>Team meeting</Subject>", meeting);
                Assert.Contains("<Start>20240102 09:00:00</Start>", meeting);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void CsvWritesOneRowPerItemAndTheDescriptionFile()
        {
            string smtp;
            string url = NewSeededStore("csv-dest.test", out smtp);
            string dir = TestEnvironment.NewTempDir("csv-dest");
            try
            {
                BrametraLogger logger = new BrametraLogger(1, "EWS", dir);
                CsvConfig config = new CsvConfig { FolderPath = Path.Combine(dir, "out") };
                // MailCopier names the file after the mailbox before the destination is made.
                config.FilePath = Path.Combine(config.FolderPath, smtp + config.FileExtension);
                config.Username = smtp;
                WriteToDestination(config, ReadSource(url, smtp, "secret", logger), logger);

                Assert.Equal(smtp, File.ReadAllText(Path.Combine(dir, "out", smtp + "-description.txt")));
                string[] lines = File.ReadAllLines(Path.Combine(dir, "out", smtp + "-items.csv"));
                Assert.Equal("seq,from_full,from_email,to_full,to_email,cc_full,cc_email,subject,date_sent,date_received,size,attachments_num,attachments_size,location,message_type,unique_id", lines[0]);
                Assert.Equal(5, lines.Length);
                string[] report = lines.Single(l => l.Contains(",Quarterly report,")).Split(',');
                Assert.Equal("bob@example.com", report[2]);
                Assert.Equal("2020-05-01T10:00:00.0000000Z", report[8]);
                Assert.Equal("2", report[11]);
                Assert.Equal("Inbox", report[13]);
                Assert.Equal("email", report[14]);
                Assert.Contains(lines, l => l.Contains(",Contacts,contact,"));
                Assert.Contains(lines, l => l.Contains(",Team meeting,") && l.Contains(",Calendar,appointment,"));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
