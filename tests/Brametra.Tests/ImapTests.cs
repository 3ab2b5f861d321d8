using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

using Brametra.BusinessLogic;
using Brametra.DataAccess.Common;
using Brametra.DataAccess.IMAP;
using Xunit;

using static Brametra.Tests.ImapTestSupport;

namespace Brametra.Tests
{
    /// <summary>
    /// IMAP source and destination against the test Dovecot (tests/dovecot/start.sh, port
    /// TestEnvironment.ImapPort). Each test begins behind the licence check (see ImapTestSupport)
    /// and uses its own folder names.
    /// </summary>
    public class ImapTests : IDisposable
    {
        static readonly DateTimeOffset Day = new DateTimeOffset(2021, 3, 10, 12, 0, 0, TimeSpan.Zero);
        static readonly byte[] Pdf = Encoding.ASCII.GetBytes("%PDF-1.4 test attachment\n");

        readonly string logDir_ = TestEnvironment.NewTempDir("imap-logs");
        readonly List<ImapDataService> services_ = new List<ImapDataService>();

        public void Dispose()
        {
            foreach (var service in services_)
            {
                try { service.Close(); } catch { }
            }
            Directory.Delete(logDir_, true);
        }

        ImapDataService Open(ImapConfig config)
        {
            var service = NewService(config, NewLogger(logDir_));
            services_.Add(service);
            Assert.True(service.Open());
            return service;
        }

        /// <summary>Seeds a source folder: a message with a PDF attachment, one without, one a week later.</summary>
        static string SeedSourceFolder()
        {
            string folder = UniqueName("Src");
            Seed(SourceUser, SourcePassword, folder,
                Message("Invoice 1", Day, "First body", "invoice.pdf", Pdf),
                Message("Hello", Day, "Second body"),
                Message("Invoice 2", Day.AddDays(7), "Third body"));
            return folder;
        }

        static BrametraFolder FindFolder(ImapDataService service, string displayName)
        {
            var view = new BrametraFolderView(300);
            view.PropertySet = new BrametraPropertySet(BrametraBasePropertySet.IdOnly, BrametraFolderSchema.DisplayName, BrametraFolderSchema.HasSubfolders, BrametraFolderSchema.TotalCount);
            var root = new ImapFolderId(service, BrametraWellKnownFolderName.MsgFolderRoot);
            return service.FindFolders(root, view).Folders.Single(f => f.DisplayName == displayName);
        }

        /// <summary>Lists a folder's items with the property set MailTool uses for the source.</summary>
        static List<BrametraItem> ListItems(ImapDataService service, BrametraFolderId folderId)
        {
            var view = new BrametraItemView(100, 0, BrametraOffsetBasePoint.Beginning);
            view.PropertySet = new BrametraPropertySet(BrametraBasePropertySet.IdOnly, BrametraItemSchema.ItemClass, BrametraItemSchema.UniqueId, BrametraItemSchema.LastModifiedTime, BrametraItemSchema.Subject, BrametraItemSchema.Size);
            return service.FindItems(folderId, view).ToList();
        }

        static List<BrametraItem> FetchWhole(ImapDataService service, IEnumerable<BrametraItem> items)
        {
            var bound = service.BindToItems(items, new BrametraPropertySet(BrametraBasePropertySet.FirstClassProperties));
            service.LoadAttachments(bound, new HashSet<BrametraItem>());
            return bound.OrderBy(i => i.Subject).ToList();
        }

        [Fact]
        public void SourceListsFoldersFindsHeadersAndFetchesWholeMessagesThroughWorkers()
        {
            string folderName = SeedSourceFolder();
            var config = SourceConfig(SourcePassword);
            var source = Open(config);

            var folder = FindFolder(source, folderName);
            Assert.Equal(3, folder.TotalCount);

            var found = ListItems(source, folder.Id);
            Assert.Equal(new[] { "Hello", "Invoice 1", "Invoice 2" }, found.Select(i => i.Subject).OrderBy(s => s));
            Assert.All(found, i => Assert.NotNull(i.UniqueId));

            StartWorkers(source, config, SourceUser, SourcePassword);
            var items = FetchWhole(source, found);

            Assert.Equal(new[] { "Hello", "Invoice 1", "Invoice 2" }, items.Select(i => i.Subject));
            var invoice = (ImapEmailMessage)items[1];
            Assert.Equal("IPM.Note", invoice.ItemClass);
            Assert.Contains("First body", invoice.Body.PlainText);
            Assert.Equal("ann@example.com", invoice.From.Address);
            Assert.Equal("bob@example.com", invoice.ToRecipients.Single().Address);
            Assert.Equal(Day.UtcDateTime, invoice.DateTimeSent.Value.ToUniversalTime());
            var attachment = (BrametraFileAttachment)invoice.Attachments.Cast<BrametraAttachment>().Single();
            Assert.Equal("invoice.pdf", attachment.Name);
            Assert.Equal(Pdf, attachment.Content);
            Assert.Equal(0, items[0].Attachments.Count);
        }

        [Fact]
        public void DestinationCreatesFolderAppendsCopiedItemsAndReadsThemBack()
        {
            string folderName = SeedSourceFolder();
            var sourceConfig = SourceConfig(SourcePassword);
            var source = Open(sourceConfig);
            StartWorkers(source, sourceConfig, SourceUser, SourcePassword);
            var items = FetchWhole(source, ListItems(source, FindFolder(source, folderName).Id));

            var destConfig = DestConfig();
            var dest = Open(destConfig);
            string copyName = UniqueName("Copy");
            var root = new ImapFolderId(dest, BrametraWellKnownFolderName.MsgFolderRoot);
            var created = dest.CreateFolder(copyName, "IPF.Note", null, root);
            dest.CopyItems(items, created.Id);

            var copyFolder = FindFolder(dest, copyName);
            Assert.Equal(3, copyFolder.TotalCount);
            StartWorkers(dest, destConfig, DestUser, DestPassword);
            var copies = FetchWhole(dest, ListItems(dest, copyFolder.Id));

            // The stored transport headers of the source items go back out as headers: each
            // subject must stay just the subject.
            Assert.Equal(new[] { "Hello", "Invoice 1", "Invoice 2" }, copies.Select(i => i.Subject));
            var invoice = (ImapEmailMessage)copies[1];
            Assert.Contains("First body", invoice.Body.PlainText);
            Assert.Equal("ann@example.com", invoice.From.Address);
            Assert.Equal(((ImapEmailMessage)items[1]).InternetMessageId, invoice.InternetMessageId);
            Assert.True(invoice.IsRead);
            var attachment = (BrametraFileAttachment)invoice.Attachments.Cast<BrametraAttachment>().Single();
            Assert.Equal("invoice.pdf", attachment.Name);
            Assert.Equal(Pdf, attachment.Content);
        }

        [Theory]
        [InlineData("Subject contains 'Invoice'", new[] { "Invoice 1", "Invoice 2" })]
        [InlineData("Subject doesn't contain 'Invoice'", new[] { "Hello" })]
        [InlineData("Sent on or before 2021-03-11", new[] { "Hello", "Invoice 1" })]
        public void FilterNarrowsTheSearch(string filter, string[] expected)
        {
            string folderName = SeedSourceFolder();
            var source = Open(SourceConfig(SourcePassword, filter));

            var found = ListItems(source, FindFolder(source, folderName).Id);

            Assert.Equal(expected, found.Select(i => i.Subject).OrderBy(s => s));
        }

        [Fact]
        public void WrongPasswordIsReportedAsInvalidUsernameOrPassword()
        {
            var service = NewService(SourceConfig("wrong-pass"), NewLogger(logDir_));
            services_.Add(service);

            var ex = Assert.Throws<BrametraAuthenticationException>(() => service.Open());
            Assert.Equal("Invalid username or password.", ex.Message);
        }

        [Fact]
        public void FromTheProgramStartTheCopyStopsAtTheLicenceAndBehindItCopiesTheMainMailbox()
        {
            // The filter keeps the copy to this test's message, whatever other folders the account holds.
            string token = UniqueName("Report");
            Seed(SourceUser, SourcePassword, UniqueName("Src"), Message(token, Day, "Report body", "report.pdf", Pdf));
            var copier = new MailCopier(0, "imap test", logDir_, BrametraLogger.LoggingLevel.DEBUG, "", "", "", true);
            var config = SourceConfig(SourcePassword, "Subject contains '" + token + "'");
            string xmlDir = TestEnvironment.NewTempDir("imap-xml");
            try
            {
                var licence = Assert.Throws<BrametraException>(() => copier.ConnectToSource(config, null, false));
                Assert.Contains("UnlockComponent", licence.Message);

                // Behind the check: the copier's own source service gets a connected Imap and logs in
                // as the refused connect request would have.
                var source = (ImapDataService)typeof(MailTool).GetField("source_", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(copier);
                HandInConnectedImap(source);
                Assert.True(source.Connect());
                StartWorkers(source, config, SourceUser, SourcePassword);
                var destConfig = ParseCommandLine(SourcePassword, xmlDir).DestConfig;
                copier.DownloadMainMailbox = true;
                copier.MailboxesSelectionKind = "all_mailboxes";
                copier.CopyTo(destConfig, null, new Collection<UserMailbox>());

                string written = string.Join("\n", Directory.GetFiles(xmlDir, "*", SearchOption.AllDirectories).Select(File.ReadAllText));
                Assert.Contains(token, written);
                Assert.Contains("Report body", written);
                // The main mailbox keeps the account's credentials, which the fetching workers log in with.
                Assert.Equal(SourceUser, config.Username);
                Assert.Equal(SourcePassword, config.Password);
            }
            finally
            {
                Directory.Delete(xmlDir, true);
            }
        }
    }
}
