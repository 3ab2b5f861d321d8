using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;

using Brametra.DataAccess.Common;
using Brametra.DataAccess.IMAP;
using Brametra.UI.ConsoleApp;
using MimeKit;
using Xunit;

namespace Brametra.Tests
{
    /// <summary>
    /// IMAP jobs stop at Imap.UnlockComponent, which refuses every code. The helpers here start
    /// behind that check: they hand ImapClient (the service's and each worker's) an Imap that its own
    /// Connect already connected to the test Dovecot, so ImapClient.Connect finds it connected and
    /// skips the unlock, and the code after it runs unchanged.
    /// </summary>
    internal static class ImapTestSupport
    {
        internal const string SourceUser = "source@localhost";
        internal const string SourcePassword = "source-pass";
        internal const string DestUser = "dest@localhost";
        internal const string DestPassword = "dest-pass";

        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// The IMAP source config exactly as the command line builds it (plus the worker settings
        /// MailCopier.ConnectToSource adds), optionally with --filter values.
        /// </summary>
        internal static ImapConfig SourceConfig(string password, params string[] filters)
        {
            var config = (ImapConfig)ParseCommandLine(password, Path.GetTempPath(), filters).SourceConfig;
            config.Timeout = 30;
            config.WorkerThreadNumber = 2;
            config.ItemsPerRequest = 2;
            return config;
        }

        /// <summary>Parses an IMAP source to XML destination command line.</summary>
        internal static CommandLineParser ParseCommandLine(string password, string destPath, params string[] filters)
        {
            var args = new List<string>
            {
                "--src_type=IMAP", "--src_url=127.0.0.1", "--src_port=" + TestEnvironment.ImapPort, "--src_security=None",
                "--src_user=" + SourceUser, "--src_password=" + password, "--download_main_mailbox",
                "--dest_type=XML", "--dest_path=" + destPath, "--log_dir=" + Path.GetTempPath(),
            };
            foreach (string filter in filters)
            {
                args.Add("--filter=" + filter);
            }
            var parser = new CommandLineParser();
            Assert.True(parser.Parse(args.ToArray()));
            return parser;
        }

        internal static ImapConfig DestConfig()
        {
            return new ImapConfig
            {
                Url = "127.0.0.1", Port = TestEnvironment.ImapPort, Security = "None", Authentication = "Normal",
                Username = DestUser, Password = DestPassword, Timeout = 30, WorkerThreadNumber = 1, ItemsPerRequest = 10,
            };
        }

        internal static BrametraLogger NewLogger(string logDir)
        {
            return new BrametraLogger(0, "IMAP", logDir, BrametraLogger.LoggingLevel.DEBUG, false);
        }

        /// <summary>An Imap connected by its own Connect (no unlock), optionally logged in.</summary>
        internal static Chilkat.Imap ConnectedImap(string user = null, string password = null)
        {
            var imap = new Chilkat.Imap { Port = TestEnvironment.ImapPort };
            Assert.True(imap.Connect("127.0.0.1"), imap.LastErrorText);
            if (user != null)
            {
                Assert.True(imap.Login(user, password), imap.LastErrorText);
            }
            return imap;
        }

        /// <summary>Hands a connected Imap to the service's main ImapClient.</summary>
        internal static void HandInConnectedImap(ImapDataService service)
        {
            var client = (ImapClient)typeof(ImapDataService).GetField("imapClient_", Private).GetValue(service);
            typeof(ImapClient).GetField("imap_", Private).SetValue(client, ConnectedImap());
        }

        /// <summary>
        /// A service as the program makes it (logger set as MailTool does), with a connected Imap
        /// handed in: its Connect then logs in with the configured credentials.
        /// </summary>
        internal static ImapDataService NewService(ImapConfig config, BrametraLogger logger)
        {
            var service = (ImapDataService)Brametra.BusinessLogic.DataServiceFactory.CreateDataService(config);
            service.Logger = logger;
            HandInConnectedImap(service);
            return service;
        }

        /// <summary>
        /// Starts the service's fetching workers the way RunFetchingThreads does, each with a
        /// logged-in Imap handed to its ImapClient, so BindToItems uses them instead of starting
        /// its own (which would stop at the unlock).
        /// </summary>
        internal static void StartWorkers(ImapDataService service, ImapConfig config, string user, string password)
        {
            Type type = typeof(ImapDataService);
            var threads = (List<KeyValuePair<ImapFetchingThread, Thread>>)type.GetField("fetchingThreads_", Private).GetValue(service);
            for (int i = 0; i < config.WorkerThreadNumber; ++i)
            {
                var worker = new ImapFetchingThread(service, service.Logger, config,
                    (SynchronizedQueue<ImapFetchingRequest>)type.GetField("itemsToFetchQueue_", Private).GetValue(service),
                    (SynchronizedQueue<ImapFetchingResponse>)type.GetField("itemsFetchedQueue_", Private).GetValue(service),
                    null, (SynchronizedQueue<string>)type.GetField("threadStateQueue_", Private).GetValue(service), i.ToString());
                var client = new ImapClient(i.ToString());
                typeof(ImapClient).GetField("imap_", Private).SetValue(client, ConnectedImap(user, password));
                typeof(ImapFetchingThread).GetField("imapClient_", Private).SetValue(worker, client);
                var thread = new Thread(worker.Run) { IsBackground = true, Name = "Test worker #" + i };
                thread.Start();
                threads.Add(new KeyValuePair<ImapFetchingThread, Thread>(worker, thread));
            }
        }

        /// <summary>Fixture data: puts messages into a new folder of the account (test setup only).</summary>
        internal static void Seed(string user, string password, string folder, params MimeMessage[] messages)
        {
            using (var client = new MailKit.Net.Imap.ImapClient())
            {
                client.Connect("127.0.0.1", TestEnvironment.ImapPort, MailKit.Security.SecureSocketOptions.None);
                client.Authenticate(user, password);
                var personal = client.GetFolder(client.PersonalNamespaces[0]);
                var target = personal.Create(folder, true);
                foreach (var message in messages)
                {
                    target.Append(new MailKit.AppendRequest(message, MailKit.MessageFlags.Seen));
                }
                client.Disconnect(true);
            }
        }

        internal static MimeMessage Message(string subject, DateTimeOffset date, string text, string attachmentName = null, byte[] attachment = null)
        {
            var message = new MimeMessage();
            message.From.Add(new MailboxAddress("Ann Sender", "ann@example.com"));
            message.To.Add(new MailboxAddress("Bob Receiver", "bob@example.com"));
            message.Subject = subject;
            message.Date = date;
            message.MessageId = Guid.NewGuid().ToString("N") + "@example.com";
            var body = new BodyBuilder { TextBody = text };
            if (attachmentName != null)
            {
                body.Attachments.Add(attachmentName, attachment);
            }
            message.Body = body.ToMessageBody();
            return message;
        }

        internal static string UniqueName(string prefix)
        {
            return prefix + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        }
    }
}
