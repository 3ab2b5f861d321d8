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
        private static readonly BrametraPropertyDefinition[] compared_ =
        {
            BrametraItemSchema.ItemClass, BrametraItemSchema.Subject, BrametraItemSchema.Body, BrametraItemSchema.DateTimeSent,
            BrametraItemSchema.DateTimeReceived, BrametraEmailMessageSchema.From, BrametraEmailMessageSchema.ToRecipients,
            BrametraContactSchema.DisplayName, BrametraContactSchema.GivenName, BrametraContactSchema.Surname,
            BrametraContactSchema.CompanyName, BrametraContactSchema.JobTitle, BrametraContactSchema.Email1EmailAddress,
            BrametraAppointmentSchema.Start, BrametraAppointmentSchema.End, BrametraAppointmentSchema.Location,
        };

        private static EwsConfig Config(string url, string user, string password)
        {
            // The worker settings MailCopier.ConnectToSource takes from the application settings.
            return new EwsConfig { Url = url, Username = user, Password = password, Version = "Exchange2013_SP1", WorkerThreadNumber = 2, ItemsPerRequest = 10, MaxAttachmentsPerRequest = 10 };
        }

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
            Thread thread = new Thread(sourceThread.Run) { IsBackground = true };
            thread.Start();
            try
            {
                Call(requests, responses, new SourceConnectRequest());
                Call(requests, responses, new SourceOpenRequest());
                Dictionary<string, List<string>> result = new Dictionary<string, List<string>>();
                ReadFolder(requests, responses, source.OpenMailbox().GetRootFolder().Id, "", result);
                Assert.Empty(failures);
                return result;
            }
            finally
            {
                sourceThread.Stop();
                thread.Join(5000);
                source.Close();
                Directory.Delete(logDir, true);
            }
        }

        /// <summary>
        /// MailCopier names the thread that makes it, which a thread allows once.
        /// </summary>
        private static void OnNewThread(Action action)
        {
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            });
            thread.Start();
            thread.Join();
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        private static void ReadFolder(SynchronizedQueue<SourceRequest> requests, SynchronizedQueue<SourceResponse> responses,
            BrametraFolderId folderId, string path, Dictionary<string, List<string>> result)
        {
            BrametraItemView itemView = new BrametraItemView(100, 0, BrametraOffsetBasePoint.Beginning);
            itemView.PropertySet = new BrametraPropertySet(BrametraBasePropertySet.IdOnly, BrametraItemSchema.ItemClass, BrametraItemSchema.UniqueId, BrametraItemSchema.LastModifiedTime, BrametraItemSchema.Size);
            BrametraFindItemsResults<BrametraItem> found = ((SourceFindItemsResponse)Call(requests, responses, new SourceFindItemsRequest(folderId, itemView))).Results;
            if (found.Items.Count > 0)
            {
                List<BrametraItem> items = ((SourceBindToItemsResponse)Call(requests, responses,
                    new SourceBindToItemsRequest(found.Items, new BrametraPropertySet(BrametraBasePropertySet.FirstClassProperties)))).Items;
                HashSet<BrametraItem> failed = new HashSet<BrametraItem>();
                Call(requests, responses, new SourceLoadAttachmentsRequest(items, failed));
                Assert.Empty(failed);
                foreach (BrametraItem item in items)
                {
                    result[path + " | " + item.Subject] = Describe(item);
                }
            }

            BrametraFolderView view = new BrametraFolderView(300, 0, BrametraOffsetBasePoint.Beginning);
            BrametraFindFoldersResults folders = ((SourceFindFoldersResponse)Call(requests, responses, new SourceFindFoldersRequest(folderId, view))).Results;
            foreach (BrametraFolder folder in folders.Folders)
            {
                ReadFolder(requests, responses, folder.Id, path + "/" + folder.DisplayName, result);
            }
        }

        private static List<string> Describe(BrametraItem item)
        {
            List<string> lines = new List<string>();
            foreach (BrametraPropertyDefinition property in compared_)
            {
                object value;
                if (item.PropertyBag.Properties.TryGetValue(property, out value) && value != null)
                {
                    lines.Add(property.Name + "=" + Format(value));
                }
            }

            foreach (BrametraAttachment attachment in item.Attachments)
            {
                BrametraFileAttachment file = attachment as BrametraFileAttachment;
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
                return body.Html ?? body.PlainText;
            }

            return value is DateTime ? ((DateTime)value).ToUniversalTime().ToString("o") : value.ToString();
        }

        private static string NewSeededStore(string host)
        {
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
            OnNewThread(() =>
            {
                // As CommandLineProgram.FindMailboxes does.
                MailCopier copier = new MailCopier(1, "Task: 1", "", BrametraLogger.LoggingLevel.INFO, "", "", "", true);
                copier.ConnectToSource(Config(url, "alice@example.com", "alice-pw"), null, false);
                List<Group> groups;
                List<Group> securityGroups;
                copier.GetMailboxesAndGroups(out mailboxes, out groups, out securityGroups);
            });

            Assert.Equal(new[] { "alice@example.com", "bob@example.com" }, mailboxes.Select(m => m.SmtpAddress).OrderBy(s => s));
            Assert.Equal(new[] { "alice", "bob" }, mailboxes.Select(m => m.Name).OrderBy(s => s));
        }

        [Fact]
        public void SourceReadsFoldersItemsAndAttachments()
        {
            string url = NewSeededStore("ews-source.test");

            Dictionary<string, List<string>> mailbox = ReadMailbox(url, "bob@example.com", "bob-pw");

            Assert.Equal(new[] { "/Calendar | Standup", "/Contacts | Erin Example", "/Inbox | Hello", "/Inbox/Projects/2024 | Report for bob@example.com" },
                mailbox.Keys.OrderBy(k => k, StringComparer.Ordinal));
            List<string> report = mailbox["/Inbox/Projects/2024 | Report for bob@example.com"];
            Assert.Contains("Body=<p>Quarterly numbers</p>", report);
            Assert.Contains("From=Carol <carol@example.com>", report);
            Assert.Contains("ToRecipients=Alice <bob@example.com>, Dave <dave@example.com>", report);
            Assert.Contains("DateTimeSent=2024-02-28T08:30:00.0000000Z", report);
            Assert.Contains("attachment numbers.csv=1,2,3\n4,5,6\n", report);
            Assert.Contains("GivenName=Erin", mailbox["/Contacts | Erin Example"]);
            Assert.Contains("Location=Room 1", mailbox["/Calendar | Standup"]);
        }

        [Fact]
        public void CopiesEwsToEwsAsTheCommandLineDoesAndReadsBackUnchanged()
        {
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
            OnNewThread(() =>
            {
                // As CommandLineProgram.Export does with --src_mailboxes.
                MailCopier copier = new MailCopier(1, "Task: 1", logDir, BrametraLogger.LoggingLevel.NONE, "", "", "", true);
                copier.ConnectToSource(parser.SourceConfig, null, false);
                copier.DownloadMainMailbox = true;
                copier.MailboxesSelectionKind = "selected_mailboxes";
                copier.CopyTo(parser.DestConfig, null, new Collection<UserMailbox> { new UserMailbox("alice@example.com", "alice@example.com", "", "", "") });
            });
            Directory.Delete(logDir, true);

            Dictionary<string, List<string>> source = ReadMailbox(sourceUrl, "alice@example.com", "alice-pw");
            Dictionary<string, List<string>> dest = ReadMailbox(destUrl, "carol@example.com", "carol-pw");
            Assert.Equal(4, source.Count);
            Assert.Equal(source.Keys.OrderBy(k => k, StringComparer.Ordinal), dest.Keys.OrderBy(k => k, StringComparer.Ordinal));
            foreach (string key in source.Keys)
            {
                Assert.Equal(source[key], dest[key]);
            }
        }

        [Theory]
        [InlineData("ews-badpw.test", "wrong", typeof(BrametraInvalidUsernameOrPasswordException))]
        [InlineData(null, "alice-pw", typeof(ServiceRequestException))]
        public void ConnectingWithAWrongPasswordOrToAnUnknownHostFails(string host, string password, Type expected)
        {
            string url = host == null ? "https://ews-nohost.test/EWS/Exchange.asmx" : TestEnvironment.NewEwsStore(host, "alice@example.com:alice-pw");
            Exception error = Record.Exception(() => OnNewThread(() =>
                new MailCopier(1, "Task: 1", "", BrametraLogger.LoggingLevel.NONE, "", "", "", true).ConnectToSource(Config(url, "alice@example.com", password), null, false)));

            Assert.IsType(expected, error);
        }
    }
}
