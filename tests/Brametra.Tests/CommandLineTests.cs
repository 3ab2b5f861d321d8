using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

using Brametra.BusinessLogic;
using Brametra.DataAccess.Common;
using Brametra.UI.ConsoleApp;
using Newtonsoft.Json.Linq;
using Xunit;

using EwsApi = Microsoft.Exchange.WebServices.Data;

namespace Brametra.Tests
{
    [Collection("Console")]
    public class CommandLineTests
    {
        internal static string Run(Func<bool> action, out bool result)
        {
            TextWriter stored = Console.Out;
            StringWriter writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                result = action();
            }
            finally
            {
                Console.SetOut(stored);
            }
            return writer.ToString();
        }

        [Fact]
        public void HelpPrintsUsageAndFilterRemarks()
        {
            CommandLineParser parser = new CommandLineParser();
            bool parsed;
            string output = Run(() => parser.Parse(new[] { "--help" }), out parsed);

            Assert.False(parsed);
            Assert.Contains("Usage: ConsoleApp SOURCE_OPTIONS DESTINATION_OPTIONS", output);
            Assert.Contains("--src_type=VALUE", output);
            Assert.Contains("REMARKS", output);
            Assert.Contains("--filter=\"Sent between 2016-07-31 and 2016-08-04\"", output);
        }

        private static CommandLineParser ParseValid(params string[] args)
        {
            CommandLineParser parser = new CommandLineParser();
            bool parsed;
            string output = Run(() => parser.Parse(args), out parsed);
            Assert.True(parsed, output);
            return parser;
        }

        private static string[] EwsSource(string url, string smtp, params string[] more)
        {
            return new[] { "--src_type=EWS", "--src_url=" + url, "--src_user=" + smtp, "--src_password=secret", "--download_main_mailbox" }.Concat(more).ToArray();
        }

        /// <summary>
        /// What CommandLineProgram does with parsed options: the mailbox list for "all"
        /// (FindMailboxes), then Export: a copier connected to the source, the CSV settings, the
        /// selection kind, and CopyTo with the named mailboxes or the list found.
        /// </summary>
        private static void Export(CommandLineParser parser, string logDir)
        {
            TestEnvironment.OnNewThread(() =>
            {
                MailCopier copier = new MailCopier(parser.TaskNumber, "Task: " + parser.TaskNumber, logDir, BrametraLogger.LoggingLevel.NONE, "", "", "", true);
                copier.ConnectToSource(parser.SourceConfig, pi => { }, false);

                Collection<UserMailbox> names = new Collection<UserMailbox>();
                Collection<UserMailbox> found = new Collection<UserMailbox>();
                if (parser.SrcMailboxes == "all")
                {
                    List<Group> groups, securityGroups;
                    copier.GetMailboxesAndGroups(out found, out groups, out securityGroups);
                }
                else if (!string.IsNullOrEmpty(parser.SrcMailboxes))
                {
                    foreach (string name in parser.SrcMailboxes.Split(','))
                    {
                        names.Add(new UserMailbox(name, name, "", "", ""));
                    }
                }

                copier.DownloadMainMailbox = parser.DownloadMainMailbox;
                copier.DownloadArchiveMailbox = parser.DownloadArchiveMailbox;
                copier.DownloadPublicFolders = parser.DownloadPublicFolders;
                if (parser.DestConfig is CsvConfig)
                {
                    copier.BuildSourceFolderTree = false;
                    copier.DownloadMessageHeadersOnly = true;
                }

                copier.MailboxesSelectionKind = names.Count > 0 ? "selected_mailboxes" : "all_mailboxes";
                copier.CopyTo(parser.DestConfig, pi => { }, names.Count > 0 ? names : found);
            });
        }

        /// <summary>
        /// What CommandLineProgram.FindMailboxes does for --get_mailboxes_list: a copier connected to
        /// the source, then GetMailboxesAndGroups.
        /// </summary>
        private static Collection<UserMailbox> ListMailboxes(CommandLineParser parser, string logDir)
        {
            Collection<UserMailbox> mailboxes = null;
            TestEnvironment.OnNewThread(() =>
            {
                MailCopier copier = new MailCopier(0, "Task: 0", logDir, BrametraLogger.LoggingLevel.INFO, "", "", "", true);
                copier.ConnectToSource(parser.SourceConfig, null, false);
                List<Group> groups, securityGroups;
                copier.GetMailboxesAndGroups(out mailboxes, out groups, out securityGroups);
            });
            return mailboxes;
        }

        /// <summary>
        /// A stand-in store whose public folders hold "Announcements" with one mail.
        /// </summary>
        private static string PublicFoldersStore(string host, string smtp)
        {
            string url = TestEnvironment.NewEwsStore(host, smtp + ":secret");
            string publicDir = Path.Combine(TestEnvironment.EwsRoot, host, "public");
            Directory.CreateDirectory(Path.Combine(publicDir, "items"));
            File.WriteAllText(Path.Combine(publicDir, "folders.json"), "[{\"id\": \"root\", \"displayName\": \"\", \"wellKnown\": \"PublicFoldersRoot\"}, "
                + "{\"id\": \"news\", \"parentId\": \"root\", \"displayName\": \"Announcements\", \"folderClass\": \"IPF.Note\"}]");
            EwsStoreSeed.Item(publicDir, "news", "EmailMessage", "IPM.Note", new JObject { ["item:Subject"] = "Office closed Friday" }, new JArray(), new JArray());
            return url;
        }

        [Fact]
        public void GetMailboxesListListsTheMailboxesOfTheStore()
        {
            string url = TestEnvironment.NewEwsStore("cli-list.test", "alice@cli-list.test:secret", "bob@cli-list.test:other");
            string logDir = TestEnvironment.NewTempDir("cli-list");
            try
            {
                CommandLineParser parser = ParseValid("--src_type=EWS", "--src_url=" + url, "--src_user=alice@cli-list.test", "--src_password=secret", "--get_mailboxes_list");
                Assert.Null(parser.DestConfig);

                Assert.Equal(new[] { "alice", "bob" }, ListMailboxes(parser, logDir).Select(m => m.Name).OrderBy(n => n));
            }
            finally
            {
                Directory.Delete(logDir, true);
            }
        }

        [Fact]
        public void CopyOfNamedMailboxToXmlWritesItsFoldersAndItems()
        {
            string smtp = "alice@cli-xml.test";
            string url = TestEnvironment.NewEwsStore("cli-xml.test", smtp + ":secret");
            FileDestinationTests.SeedMailbox(url, smtp, "secret");
            string dir = TestEnvironment.NewTempDir("cli-xml");
            // A path relative to the working folder; the second copy into it finds the items already there.
            string outDir = "cli-xml-out-" + Path.GetFileName(dir);
            try
            {
                Export(ParseValid(EwsSource(url, smtp, "--src_mailboxes=" + smtp, "--dest_type=XML", "--dest_path=" + outDir)), dir);
                // The second as the program runs it, its output going to the test host's pipe.
                int status = 1;
                bool ran;
                string printed = Run(() => { TestEnvironment.OnNewThread(() => status = CommandLineProgram._Main(
                    EwsSource(url, smtp, "--src_mailboxes=" + smtp, "--dest_type=XML", "--dest_path=" + outDir, "--log_dir=" + dir))); return true; }, out ran);
                Assert.Equal(0, status);
                Assert.Contains(smtp + " items have been downloaded.", printed);

                string[] mails = Directory.GetFiles(Path.Combine(outDir, "Inbox"), "*.xml").Select(File.ReadAllText).ToArray();
                Assert.Equal(2, mails.Length);
                string report = mails.Single(x => x.Contains("<Subject>Quarterly report</Subject>"));
                Assert.Contains("<Name>report.txt</Name>", report);
                Assert.Contains("<Subject>Original mail</Subject>", report);
                Assert.Single(Directory.GetFiles(Path.Combine(outDir, "Contacts"), "*.xml"));
                Assert.Single(Directory.GetFiles(Path.Combine(outDir, "Calendar"), "*.xml"));
            }
            finally
            {
                Directory.Delete(dir, true);
                Directory.Delete(outDir, true);
            }
        }

        /// <summary>
        /// What CommandLineProgram.Compare does for --compare: a MailComparer over the parsed configs, then its summary.
        /// </summary>
        private static string Compare(CommandLineParser parser)
        {
            MailComparer comparer = new MailComparer();
            comparer.Compare(parser.SourceConfig, parser.DestConfig, pi => { });
            return comparer.GetSummary();
        }

        [Fact]
        public void CompareOfAMailboxWithItsXmlExportFindsTheSameItemsThenAMissingOne()
        {
            string smtp = "alice@cli-compare.test";
            string url = TestEnvironment.NewEwsStore("cli-compare.test", smtp + ":secret");
            EwsStoreSeed.SeedMailbox(url, smtp);
            string dir = TestEnvironment.NewTempDir("cli-compare");
            try
            {
                string outDir = Path.Combine(dir, "out");
                string[] args = EwsSource(url, smtp, "--src_mailboxes=" + smtp, "--dest_type=XML", "--dest_path=" + outDir);
                Export(ParseValid(args), dir);
                CommandLineParser parser = ParseValid(args.Concat(new[] { "--compare" }).ToArray());
                Assert.True(parser.Compare);

                string summary = Compare(parser);
                Assert.Contains("Source folder: Inbox\nDestination folder: Inbox\nSource items count: 1\nDestination items count: 1\nEqual items count: 1\n", summary);
                Assert.Contains("Source folder: Calendar\nDestination folder: Calendar\nSource items count: 1\nDestination items count: 1\nEqual items count: 1\n", summary);
                Assert.DoesNotMatch("(Missed in (Destination|Source)|Different) items count: [1-9]", summary);
                Assert.DoesNotContain("Source folder: \n", summary);

                File.Delete(Directory.GetFiles(Path.Combine(outDir, "Inbox")).First());
                Assert.Contains("Destination folder: Inbox\nSource items count: 1\nDestination items count: 0\nEqual items count: 0\nMissed in Destination items count: 1\n", Compare(parser));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void CopyOfAllMailboxesToCsvWritesAFilePairPerMailbox()
        {
            string url = TestEnvironment.NewEwsStore("cli-csv.test", "alice@cli-csv.test:secret", "bob@cli-csv.test:secret");
            FileDestinationTests.SeedMailbox(url, "alice@cli-csv.test", "secret");
            string dir = TestEnvironment.NewTempDir("cli-csv");
            try
            {
                string outDir = Path.Combine(dir, "out");
                Export(ParseValid(EwsSource(url, "alice@cli-csv.test", "--src_mailboxes=all", "--dest_type=CSV", "--dest_path=" + outDir)), dir);

                Assert.Equal(5, File.ReadAllLines(Path.Combine(outDir, "alice@cli-csv.test-items.csv")).Length);
                Assert.Single(File.ReadAllLines(Path.Combine(outDir, "bob@cli-csv.test-items.csv")));
                Assert.Equal("bob", File.ReadAllText(Path.Combine(outDir, "bob@cli-csv.test-description.txt")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void FilterCopiesOnlyTheMatchingItems()
        {
            string smtp = "alice@cli-filter.test";
            string url = TestEnvironment.NewEwsStore("cli-filter.test", smtp + ":secret");
            FileDestinationTests.SeedMailbox(url, smtp, "secret");
            string dir = TestEnvironment.NewTempDir("cli-filter");
            try
            {
                string outDir = Path.Combine(dir, "out");
                Export(ParseValid(EwsSource(url, smtp, "--filter=Sent on or before 2021-01-01", "--dest_type=CSV", "--dest_path=" + outDir)), dir);

                string[] lines = File.ReadAllLines(Path.Combine(outDir, smtp + "-items.csv"));
                Assert.Equal(2, lines.Length);
                Assert.Contains(",Quarterly report,", lines[1]);

                // The last 7 days include today.
                new EwsApi.EmailMessage(TestEnvironment.EwsLogin(url, smtp, "secret")) { Subject = "Received today" }.Save(EwsApi.WellKnownFolderName.Inbox);
                string recentDir = Path.Combine(dir, "recent");
                Export(ParseValid(EwsSource(url, smtp, "--filter=Received in the last 7 days", "--dest_type=CSV", "--dest_path=" + recentDir)), dir);
                Assert.Contains(File.ReadAllLines(Path.Combine(recentDir, smtp + "-items.csv")), line => line.Contains(",Received today,"));

                EwsApi.EmailMessage secret = new EwsApi.EmailMessage(TestEnvironment.EwsLogin(url, smtp, "secret")) { Subject = "Blind copy" };
                secret.BccRecipients.Add(new EwsApi.EmailAddress("Carol", "carol@cli-filter.test"));
                secret.Save(EwsApi.WellKnownFolderName.Inbox);
                string bccDir = Path.Combine(dir, "bcc");
                Export(ParseValid(EwsSource(url, smtp, "--filter=Bcc contains 'carol'", "--dest_type=CSV", "--dest_path=" + bccDir)), dir);
                string bcc = File.ReadAllText(Path.Combine(bccDir, smtp + "-items.csv"));
                Assert.Contains(",Blind copy,", bcc);
                Assert.DoesNotContain(",Received today,", bcc);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void CopyOfArchiveMailboxToXmlWritesItUnderInPlaceArchive()
        {
            string smtp = "alice@cli-archive.test";
            string url = TestEnvironment.NewEwsStore("cli-archive.test");
            File.WriteAllText(Path.Combine(TestEnvironment.EwsRoot, "cli-archive.test", "mailboxes.json"), "[{\"smtp\": \"" + smtp + "\", \"password\": \"secret\", \"hasArchive\": true}]");
            new EwsApi.EmailMessage(TestEnvironment.EwsLogin(url, smtp, "secret")) { Subject = "Archived mail" }.Save(EwsApi.WellKnownFolderName.ArchiveInbox);
            string dir = TestEnvironment.NewTempDir("cli-archive");
            try
            {
                string outDir = Path.Combine(dir, "out");
                Export(ParseValid("--src_type=EWS", "--src_url=" + url, "--src_user=" + smtp, "--src_password=secret", "--src_mailboxes=" + smtp,
                    "--download_archive_mailbox", "--dest_type=XML", "--dest_path=" + outDir), dir);

                string mail = File.ReadAllText(Directory.GetFiles(Path.Combine(outDir, "In-Place Archive", "Inbox"), "*.xml").Single());
                Assert.Contains("<Subject>Archived mail</Subject>", mail);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ClearDestinationEmptiesAnEwsDestinationBeforeTheCopy()
        {
            string url = TestEnvironment.NewEwsStore("cli-clear.test", "alice@cli-clear.test:secret", "bob@cli-clear.test:bobpw");
            FileDestinationTests.SeedMailbox(url, "alice@cli-clear.test", "secret");
            EwsApi.ExchangeService bob = TestEnvironment.EwsLogin(url, "bob@cli-clear.test", "bobpw");
            new EwsApi.EmailMessage(bob) { Subject = "Bob's own mail" }.Save(EwsApi.WellKnownFolderName.Inbox);
            string dir = TestEnvironment.NewTempDir("cli-clear");
            try
            {
                Export(ParseValid(EwsSource(url, "alice@cli-clear.test", "--src_mailboxes=alice@cli-clear.test", "--dest_type=EWS", "--dest_url=" + url,
                    "--dest_user=bob@cli-clear.test", "--dest_password=bobpw", "--clear_destination")), dir);

                IEnumerable<string> subjects = bob.FindItems(EwsApi.WellKnownFolderName.Inbox, new EwsApi.ItemView(10)).Items.Select(i => i.Subject);
                Assert.Equal(new[] { "Lunch", "Quarterly report" }, subjects.OrderBy(s => s));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void CopyOfPublicFoldersToXmlWritesTheirItemsAndListsThem()
        {
            string smtp = "alice@cli-public.test";
            string url = PublicFoldersStore("cli-public.test", smtp);
            string dir = TestEnvironment.NewTempDir("cli-public");
            try
            {
                string outDir = Path.Combine(dir, "out");
                CommandLineParser parser = ParseValid("--src_type=EWS", "--src_url=" + url, "--src_user=" + smtp, "--src_password=secret",
                    "--download_public_folders", "--dest_type=XML", "--dest_path=" + outDir);
                Export(parser, dir);

                string mail = File.ReadAllText(Directory.GetFiles(Path.Combine(outDir, "Announcements"), "*.xml").Single());
                Assert.Contains("<Subject>Office closed Friday</Subject>", mail);
                Assert.Contains(ListMailboxes(parser, dir), m => m.Name == "PublicFolders" && m.RecipientType == "PublicFolderMailbox");
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void CopyOfPublicFoldersToCsvWritesThemToAFileOfTheirOwn()
        {
            string smtp = "alice@cli-public-csv.test";
            string url = PublicFoldersStore("cli-public-csv.test", smtp);
            string dir = TestEnvironment.NewTempDir("cli-public-csv");
            try
            {
                string outDir = Path.Combine(dir, "out");
                Export(ParseValid("--src_type=EWS", "--src_url=" + url, "--src_user=" + smtp, "--src_password=secret",
                    "--download_public_folders", "--dest_type=CSV", "--dest_path=" + outDir), dir);

                Assert.Contains(",Office closed Friday,", File.ReadAllLines(Path.Combine(outDir, "Public folders-items.csv"))[1]);
                Assert.Equal("Public folders", File.ReadAllText(Path.Combine(outDir, "Public folders-description.txt")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        private const string Ews = "--src_type=EWS --src_url=https://refused.test/EWS/Exchange.asmx --src_user=a@refused.test --src_password=p";

        [Theory]
        [InlineData(Ews + " --dest_type=XML --dest_path=/tmp/x", "Cannot parse parameter(s).")]
        [InlineData("--src_type=EWS --src_url=https://refused.test/EWS/Exchange.asmx --src_user=a@refused.test --download_main_mailbox --dest_type=XML --dest_path=/tmp/x", "Cannot parse parameter(s).")]
        [InlineData(Ews + " --download_main_mailbox --src_exchange_version=Exchange2019 --dest_type=XML --dest_path=/tmp/x", "Cannot parse parameter(s).")]
        [InlineData(Ews + " --download_public_folders --src_mailboxes=a@refused.test --dest_type=XML --dest_path=/tmp/x", "Cannot parse parameter(s).")]
        [InlineData(Ews + " --download_main_mailbox --dest_type=CSV", "Cannot parse parameter(s).")]
        [InlineData(Ews + " --download_main_mailbox --dest_type=XLS --dest_path=/tmp/x", "Cannot parse parameter(s).")]
        [InlineData("--src_type=IMAP --src_url=imap.refused.test --src_user=a --src_password=p --download_main_mailbox --download_archive_mailbox --dest_type=XML --dest_path=/tmp/x", "Cannot parse parameter(s).")]
        [InlineData("--src_type=PST --download_main_mailbox --dest_type=XML --dest_path=/tmp/x", "Cannot parse parameter(s).")]
        [InlineData(Ews + " --download_main_mailbox --dest_type=XML --dest_path=/tmp/x --filter=Colour|is|red", "Cannot parse the filter(s).")]
        [InlineData(Ews + " --download_main_mailbox --dest_type=XML --dest_path=/tmp/x --filter=Subject|contains|report", "Cannot parse the filter(s).")]
        [InlineData(Ews + " --download_main_mailbox --dest_type=XML --dest_path=/tmp/x --filter=Sent|between|2020-01-01", "Cannot parse the filter(s).")]
        [InlineData(Ews + " --download_main_mailbox --dest_type=XML --dest_path=/tmp/x --filter=Kind|cars", "Cannot parse the filter(s).")]
        [InlineData(Ews + " --download_main_mailbox --dest_type=XML --dest_path=/tmp/x --filter=Sent|on|2020-13-45", "was not recognized as a valid date")]
        [InlineData(Ews + " --download_main_mailbox --dest_type=XML --dest_path=/tmp/x --task_number=abc", "Could not convert string `abc'")]
        public void BadInputIsRefusedWithExitCodeOne(string args, string message)
        {
            // '|' stands for a space inside one argument.
            string[] argv = args.Split(' ').Select(a => a.Replace('|', ' ')).ToArray();
            int status = 0;
            string output = Run(() => { status = CommandLineProgram._Main(argv); return true; }, out bool unused);

            Assert.Equal(1, status);
            Assert.Contains(message, output);
        }
    }
}
