using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime.ExceptionServices;
using System.Threading;

using Brametra.BusinessLogic;
using Brametra.DataAccess.Common;
using Brametra.DataAccess.EWS;
using Brametra.UI.ConsoleApp;
using Microsoft.Exchange.WebServices.Data;
using Xunit;

namespace Brametra.Tests
{
    /// <summary>
    /// EWS as source and destination, over the stand-in Exchange store. Each test has its own store host.
    /// </summary>
    [Collection("Console")]
    public class EwsTests
    {
        /// <summary>
        /// Only these properties are described. Ids, sizes and modification times differ between
        /// stores, and leaving them out lets a copy compare equal to its source.
        /// </summary>
        private static readonly BrametraPropertyDefinition[] compared_ =
        {
            BrametraItemSchema.ItemClass, BrametraItemSchema.Subject, BrametraItemSchema.Body, BrametraItemSchema.DateTimeSent,
            BrametraItemSchema.DateTimeReceived, BrametraEmailMessageSchema.From, BrametraEmailMessageSchema.ToRecipients,
            BrametraContactSchema.DisplayName, BrametraContactSchema.GivenName, BrametraContactSchema.Surname,
            BrametraContactSchema.CompanyName, BrametraContactSchema.JobTitle, BrametraContactSchema.Email1EmailAddress,
            BrametraAppointmentSchema.Start, BrametraAppointmentSchema.End, BrametraAppointmentSchema.Location, BrametraAppointmentSchema.BusyStatus,
        };

        /// <summary>
        /// Worker counts and batch sizes are small so the worker threads are used even for a few
        /// items.
        /// </summary>
        private static EwsConfig Config(string url, string user, string password)
        {
            // The worker settings MailCopier.ConnectToSource takes from the application settings.
            return new EwsConfig { Url = url, Username = user, Password = password, Version = "Exchange2013_SP1", WorkerThreadNumber = 2, ItemsPerRequest = 10, MaxAttachmentsPerRequest = 10 };
        }

        /// <summary>
        /// The loop polls up to 600 times at 50 ms, about 30 s, before TimeoutException. Responses
        /// are matched by order alone, so only one request may be outstanding at a time.
        /// </summary>
        private static SourceResponse Call(SynchronizedQueue<SourceRequest> requests, SynchronizedQueue<SourceResponse> responses, SourceRequest request)
        {
            requests.Put(request);
            for (int i = 0; i < 600; i++)
            {
                SourceResponse response = responses.Get();
                if (response != null)
                {
                    if (response.Error != null)
                    {
                        // ExceptionDispatchInfo rethrows the source thread's exception with its
                        // original stack trace.
                        ExceptionDispatchInfo.Capture(response.Error).Throw();
                    }

                    return response;
                }

                Thread.Sleep(50);
            }

            throw new TimeoutException(request.GetType().Name);
        }

        /// <summary>
        /// Reads a whole mailbox with an EwsDataService driven by a SourceThread, as MailCopier does: open, the
        /// folder tree from the root, each folder's items, bound with first-class properties and their attachments
        /// loaded by the worker threads. Returns "folder path | subject" -> one line per compared property and
        /// attachment.
        /// </summary>
        internal static Dictionary<string, List<string>> ReadMailbox(string url, string user, string password)
        {
            BrametraDataService source = DataServiceFactory.CreateDataService(Config(url, user, password));
            string logDir = TestEnvironment.NewTempDir("ews-log");
            source.Logger = new BrametraLogger(1, "EWS", logDir, BrametraLogger.LoggingLevel.NONE, false);
            List<string> failures = new List<string>();
            source.OnSendProgressMessage = message => { };
            source.OnItemsDownloaded = count => { };
            source.OnAttachmentsDownloaded = count => { };
            source.OnAddNotification = (notification, save) => { };
            source.OnReadingItemFailed = (ex, item, message) => failures.Add(message + ": " + ex);
            source.OnReadingItemPropertiesFailed = (bag, properties) => failures.Add(string.Join(", ", properties.Select(p => p.Key + ": " + p.Value)));
            SynchronizedQueue<SourceRequest> requests = new SynchronizedQueue<SourceRequest>();
            SynchronizedQueue<SourceResponse> responses = new SynchronizedQueue<SourceResponse>();
            SourceThread sourceThread = new SourceThread(null, source, requests, responses);
            // As a background thread, a hung source cannot keep the test process alive.
            Thread thread = new Thread(sourceThread.Run) { IsBackground = true };
            thread.Start();
            try
            {
                // Connect must come before open, and open before OpenMailbox below.
                Call(requests, responses, new SourceConnectRequest());
                Call(requests, responses, new SourceOpenRequest());
                Dictionary<BrametraItem, string> found = new Dictionary<BrametraItem, string>();
                // The root path is "", so top folders come out as "/Inbox" and so on.
                FindItems(requests, responses, source.OpenMailbox().GetRootFolder().Id, "", found);

                // One bind and one attachment load for the whole mailbox keeps the worker threads' polling short.
                List<BrametraItem> items = ((SourceBindToItemsResponse)Call(requests, responses,
                    new SourceBindToItemsRequest(found.Keys.ToList(), new BrametraPropertySet(BrametraBasePropertySet.FirstClassProperties)))).Items;
                HashSet<BrametraItem> failed = new HashSet<BrametraItem>();
                Call(requests, responses, new SourceLoadAttachmentsRequest(items, failed));
                Assert.Empty(failed);
                Assert.Empty(failures);
                // Bound items are matched to their paths by id string, not by object instance,
                // since the bind returns its own item list.
                Dictionary<string, string> paths = found.ToDictionary(kv => kv.Key.Id.ToString(), kv => kv.Value);
                Dictionary<string, List<string>> result = new Dictionary<string, List<string>>();
                foreach (BrametraItem item in items)
                {
                    // Path plus subject must be unique within a mailbox, or a later item
                    // overwrites an earlier one.
                    result[paths[item.Id.ToString()] + " | " + item.Subject] = Describe(item);
                }

                return result;
            }
            finally
            {
                // The source thread is stopped and joined for at most 5 s, and the log directory
                // is removed, even when an assertion failed.
                sourceThread.Stop();
                thread.Join(5000);
                source.Close();
                Directory.Delete(logDir, true);
            }
        }

        private static void FindItems(SynchronizedQueue<SourceRequest> requests, SynchronizedQueue<SourceResponse> responses,
            BrametraFolderId folderId, string path, Dictionary<BrametraItem, string> found)
        {
            // Only one page is read, up to 100 items per folder from the beginning, which covers
            // the seeded mailboxes.
            BrametraItemView itemView = new BrametraItemView(100, 0, BrametraOffsetBasePoint.Beginning);
            itemView.PropertySet = new BrametraPropertySet(BrametraBasePropertySet.IdOnly, BrametraItemSchema.ItemClass, BrametraItemSchema.UniqueId, BrametraItemSchema.LastModifiedTime, BrametraItemSchema.Size);
            foreach (BrametraItem item in ((SourceFindItemsResponse)Call(requests, responses, new SourceFindItemsRequest(folderId, itemView))).Results.Items)
            {
                found[item] = path;
            }

            // Likewise, only the first 300 subfolders at each level are visited.
            BrametraFolderView view = new BrametraFolderView(300, 0, BrametraOffsetBasePoint.Beginning);
            BrametraFindFoldersResults folders = ((SourceFindFoldersResponse)Call(requests, responses, new SourceFindFoldersRequest(folderId, view))).Results;
            foreach (BrametraFolder folder in folders.Folders)
            {
                // A depth-first walk, with the path built from display names.
                FindItems(requests, responses, folder.Id, path + "/" + folder.DisplayName, found);
            }
        }

        private static List<string> Describe(BrametraItem item)
        {
            List<string> lines = new List<string>();
            foreach (BrametraPropertyDefinition property in compared_)
            {
                object value;
                // A missing or null property gives no line, so unset and absent compare the same.
                if (item.PropertyBag.Properties.TryGetValue(property, out value) && value != null)
                {
                    lines.Add(property.Name + "=" + Format(value));
                }
            }

            foreach (BrametraAttachment attachment in item.Attachments)
            {
                BrametraFileAttachment file = attachment as BrametraFileAttachment;
                // Attachment content is decoded as UTF-8 text.
                lines.Add("attachment " + attachment.Name + "=" + (file == null || file.Content == null ? "(none)" : Encoding.UTF8.GetString(file.Content)));
            }

            return lines;
        }

        private static string Format(object value)
        {
            BrametraEmailAddress address = value as BrametraEmailAddress;
            if (address != null)
            {
                return address.Name + " <" + address.Address + ">";
            }

            BrametraEmailAddressCollection addresses = value as BrametraEmailAddressCollection;
            if (addresses != null)
            {
                return string.Join(", ", addresses.Select(Format));
            }

            BrametraMessageBody body = value as BrametraMessageBody;
            if (body != null)
            {
                // HTML is preferred over plain text when both are present.
                return body.Html ?? body.PlainText;
            }

            // Times are shown in UTC round-trip format, so stores returning local or UTC times
            // give the same string. An unspecified Kind is taken as local.
            return value is DateTime ? ((DateTime)value).ToUniversalTime().ToString("o") : value.ToString();
        }

        private static string NewSeededStore(string host)
        {
            // Credentials are given as "user:password", one per mailbox.
            string url = TestEnvironment.NewEwsStore(host, "alice@example.com:alice-pw", "bob@example.com:bob-pw");
            EwsStoreSeed.SeedMailbox(url, "alice@example.com");
            EwsStoreSeed.SeedMailbox(url, "bob@example.com");
            return url;
        }

        [Fact]
        public void ListsMailboxesThroughPowerShell()
        {
            string url = NewSeededStore("ews-list.test");
            Collection<UserMailbox> mailboxes = null;
            TestEnvironment.OnNewThread(() =>
            {
                // As CommandLineProgram.FindMailboxes does.
                MailCopier copier = new MailCopier(1, "Task: 1", "", BrametraLogger.LoggingLevel.INFO, "", "", "", true);
                copier.ConnectToSource(Config(url, "alice@example.com", "alice-pw"), null, false);
                List<Group> groups;
                List<Group> securityGroups;
                copier.GetMailboxesAndGroups(out mailboxes, out groups, out securityGroups);
            });

            // The names are sorted because the listing order is not part of the contract.
            Assert.Equal(new[] { "alice@example.com", "bob@example.com" }, mailboxes.Select(m => m.SmtpAddress).OrderBy(s => s));
            Assert.Equal(new[] { "alice", "bob" }, mailboxes.Select(m => m.Name).OrderBy(s => s));
        }

        /// <summary>
        /// What ReadMailbox gives for a mailbox EwsStoreSeed filled.
        /// </summary>
        private static void AssertSeededMailbox(string smtp, Dictionary<string, List<string>> mailbox)
        {
            Dictionary<string, string[]> expected = new Dictionary<string, string[]>
            {
                ["/Calendar | Standup"] = new[] { "ItemClass=IPM.Appointment", "Subject=Standup", "DateTimeReceived=2024-03-01T10:00:00.0000000Z",
                    "Start=2024-03-05T09:00:00.0000000Z", "End=2024-03-05T09:15:00.0000000Z", "Location=Room 1", "BusyStatus=olBusy" },
                ["/Contacts | Erin Example"] = new[] { "ItemClass=IPM.Contact", "Subject=Erin Example", "DateTimeReceived=2024-03-01T10:00:00.0000000Z",
                    "DisplayName=Erin Example", "GivenName=Erin", "Surname=Example", "CompanyName=ACME", "JobTitle=Engineer", "Email1EmailAddress=erin@example.com" },
                ["/Inbox | Hello"] = new[] { "ItemClass=IPM.Note", "Subject=Hello", "Body=plain hi", "DateTimeReceived=2024-03-01T10:00:00.0000000Z",
                    "From=Dave <dave@example.com>" },
                ["/Inbox/Projects/2024 | Report for " + smtp] = new[] { "ItemClass=IPM.Note", "Subject=Report for " + smtp, "Body=<p>Quarterly numbers</p>",
                    "DateTimeSent=2024-02-28T08:30:00.0000000Z", "DateTimeReceived=2024-02-28T08:31:00.0000000Z", "From=Carol <carol@example.com>",
                    "ToRecipients=Alice <" + smtp + ">, Dave <dave@example.com>", "attachment numbers.csv=1,2,3\n4,5,6\n" },
            };

            // An ordinal sort makes this an exact comparison of the key sets.
            Assert.Equal(expected.Keys.OrderBy(k => k, StringComparer.Ordinal), mailbox.Keys.OrderBy(k => k, StringComparer.Ordinal));
            foreach (KeyValuePair<string, string[]> item in expected)
            {
                Assert.Equal(item.Value, mailbox[item.Key]);
            }
        }

        [Fact]
        public void SourceReadsFoldersItemsAndAttachments()
        {
            string url = NewSeededStore("ews-source.test");

            // Reading bob's mailbox checks that seeding and reading keep each mailbox's own
            // subject.
            AssertSeededMailbox("bob@example.com", ReadMailbox(url, "bob@example.com", "bob-pw"));
        }

        [Fact]
        public void CopiesEwsToEwsAsTheCommandLineDoesAndReadsBackUnchanged()
        {
            // Source and destination use separate hosts, so their stores do not mix.
            string sourceUrl = NewSeededStore("ews-copy-src.test");
            string destUrl = TestEnvironment.NewEwsStore("ews-copy-dst.test", "carol@example.com:carol-pw");
            CommandLineParser parser = new CommandLineParser();
            Assert.True(parser.Parse(new[]
            {
                "--src_type=EWS", "--src_url=" + sourceUrl, "--src_user=alice@example.com", "--src_password=alice-pw",
                "--src_mailboxes=alice@example.com", "--download_main_mailbox",
                "--dest_type=EWS", "--dest_url=" + destUrl, "--dest_user=carol@example.com", "--dest_password=carol-pw",
            }));

            string logDir = TestEnvironment.NewTempDir("ews-copy-log");
            TestEnvironment.OnNewThread(() =>
            {
                // As CommandLineProgram.Export does with --src_mailboxes.
                MailCopier copier = new MailCopier(1, "Task: 1", logDir, BrametraLogger.LoggingLevel.NONE, "", "", "", true);
                copier.ConnectToSource(parser.SourceConfig, null, false);
                copier.DownloadMainMailbox = true;
                copier.MailboxesSelectionKind = "selected_mailboxes";
                // Only alice is copied, into carol's destination mailbox. The check below expects
                // alice's folders, items and attachment there, with their paths unchanged.
                copier.CopyTo(parser.DestConfig, null, new Collection<UserMailbox> { new UserMailbox("alice@example.com", "alice@example.com", "", "", "") });
            });
            Directory.Delete(logDir, true);

            AssertSeededMailbox("alice@example.com", ReadMailbox(destUrl, "carol@example.com", "carol-pw"));
        }

        [Theory]
        [InlineData("ews-badpw.test", "wrong", typeof(BrametraInvalidUsernameOrPasswordException))]
        [InlineData(null, "alice-pw", typeof(ServiceRequestException))]
        public void ConnectingWithAWrongPasswordOrToAnUnknownHostFails(string host, string password, Type expected)
        {
            // A null host gives a URL with no store behind it.
            string url = host == null ? "https://ews-nohost.test/EWS/Exchange.asmx" : TestEnvironment.NewEwsStore(host, "alice@example.com:alice-pw");
            Exception error = Record.Exception(() => TestEnvironment.OnNewThread(() =>
                new MailCopier(1, "Task: 1", "", BrametraLogger.LoggingLevel.NONE, "", "", "", true).ConnectToSource(Config(url, "alice@example.com", password), null, false)));

            // IsType requires the exact exception type, not a derived one, to come out of the
            // connect.
            Assert.IsType(expected, error);
        }
    }
}
