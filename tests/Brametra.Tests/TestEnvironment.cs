using System;
using System.IO;
using System.Linq;

using Microsoft.Exchange.WebServices.Data;
using Newtonsoft.Json;

namespace Brametra.Tests
{
    /// <summary>
    /// Shared settings of the test run: one EWS stand-in root for the whole process (each test makes its own
    /// host folder under it, so tests never share a store), fresh temp folders, the Dovecot port.
    /// </summary>
    internal static class TestEnvironment
    {
        static TestEnvironment()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("EWS_STANDIN_DIR")))
            {
                Environment.SetEnvironmentVariable("EWS_STANDIN_DIR", NewTempDir("ews"));
            }
        }

        internal static string EwsRoot
        {
            get { return Environment.GetEnvironmentVariable("EWS_STANDIN_DIR"); }
        }

        internal static int ImapPort
        {
            get { return int.Parse(Environment.GetEnvironmentVariable("IMAP_PORT") ?? "14300"); }
        }

        /// <summary>
        /// Runs the action on a new thread, as the program's main thread: MailCopier and MailExaminer
        /// name the thread they are created on, which a test runner's thread may not allow.
        /// </summary>
        internal static void OnNewThread(Action action)
        {
            Exception failure = null;
            System.Threading.Thread thread = new System.Threading.Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
            });
            thread.Start();
            thread.Join();
            if (failure != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
            }
        }

        internal static string NewTempDir(string name)
        {
            string path = Path.Combine(Path.GetTempPath(), "brametra-tests", name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Makes an empty stand-in Exchange store for a new host and returns its EWS URL. Each mailbox is
        /// "smtp:password".
        /// </summary>
        internal static string NewEwsStore(string host, params string[] mailboxes)
        {
            string dir = Path.Combine(EwsRoot, host.ToLowerInvariant());
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "store.json"), "{\"autoCreateMailboxes\": true}");
            File.WriteAllText(Path.Combine(dir, "mailboxes.json"), JsonConvert.SerializeObject(mailboxes.Select(m => new
            {
                smtp = m.Split(':')[0],
                displayName = m.Split(':')[0].Split('@')[0],
                password = m.Split(':')[1]
            })));
            return string.Format("https://{0}/EWS/Exchange.asmx", host);
        }

        /// <summary>
        /// An EWS API client logged into a mailbox of a stand-in store, to seed it or read it back.
        /// </summary>
        internal static ExchangeService EwsLogin(string url, string smtp, string password)
        {
            return new ExchangeService { Url = new Uri(url), Credentials = new WebCredentials(smtp, password) };
        }
    }
}
