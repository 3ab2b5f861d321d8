using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

using Brametra.UI.ConsoleApp;
using Microsoft.Exchange.WebServices.Data;
using Xunit;

namespace Brametra.Tests
{
    /// <summary>
    /// The named-pipe mode as a front end drives it: the test owns the two pipe servers, runs
    /// NamedPipeStreamsProgram.Main(req, resp) on a thread and talks to it in length-prefixed UTF-8 frames.
    /// </summary>
    public class PipeTests
    {
        /// <summary>
        /// Every wait in this class is bounded by this, so a hung program fails the test instead of
        /// blocking the run.
        /// </summary>
        private static readonly TimeSpan Patience = TimeSpan.FromSeconds(60);

        /// <summary>
        /// Owns the server ends of both pipes; the program connects to them as a client. Disposing
        /// closes both pipes.
        /// </summary>
        private sealed class FrontEnd : IDisposable
        {
            private readonly NamedPipeServerStream request_;
            private readonly NamedPipeServerStream response_;
            private readonly NamedPipeStreamsProgram program_ = new NamedPipeStreamsProgram();
            private readonly Thread thread_;
            private int exitCode_ = -1;

            internal FrontEnd()
            {
                // Twelve hex characters of a fresh GUID give each FrontEnd its own pipe names, so
                // tests running side by side never meet on a pipe.
                string id = Guid.NewGuid().ToString("N").Substring(0, 12);
                // Both servers exist before the program thread starts, so the program's connect
                // finds them.
                request_ = new NamedPipeServerStream("brt-req-" + id, PipeDirection.InOut);
                response_ = new NamedPipeServerStream("brt-resp-" + id, PipeDirection.InOut);
                // exitCode_ stays -1 until Main returns; ExitCode reads it only after Join.
                thread_ = new Thread(() => exitCode_ = program_.Main("brt-req-" + id, "brt-resp-" + id));
                // Background, so a program still blocked on a pipe cannot keep the test process
                // alive.
                thread_.IsBackground = true;
                thread_.Start();
                // The constructor fails unless the program opens both pipes within Patience.
                Assert.True(request_.WaitForConnectionAsync().Wait(Patience), "the program did not connect the request pipe");
                Assert.True(response_.WaitForConnectionAsync().Wait(Patience), "the program did not connect the response pipe");
            }

            internal void Send(string xml)
            {
                // A frame is a 4-byte length in machine byte order, then the body. The length
                // counts UTF-8 bytes, not characters: "<a>é</a>" is 8 characters but 9 bytes.
                byte[] bytes = Encoding.UTF8.GetBytes(xml);
                request_.Write(BitConverter.GetBytes(bytes.Length), 0, 4);
                request_.Write(bytes, 0, bytes.Length);
                // Flushed so the program can read the whole frame now.
                request_.Flush();
            }

            internal XmlElement Receive()
            {
                // A blocking pipe Read has no timeout, so the read runs as a task that can be
                // waited on with Patience. After a timeout the task keeps reading.
                Task<string> read = System.Threading.Tasks.Task.Run(() =>
                {
                    // A pipe closed mid-frame throws EndOfStreamException here, which reaches the
                    // test through Wait.
                    int length = BitConverter.ToInt32(ReadExactly(4), 0);
                    return Encoding.UTF8.GetString(ReadExactly(length));
                });
                Assert.True(read.Wait(Patience), "no response");
                XmlDocument doc = new XmlDocument();
                // The body must be one well-formed XML document, or LoadXml throws.
                doc.LoadXml(read.Result);
                return doc.DocumentElement;
            }

            /// <summary>
            /// Sends a request and returns its responses up to the first one that is not Progress.
            /// </summary>
            internal List<XmlElement> Run(string request)
            {
                Send(request);
                List<XmlElement> responses = new List<XmlElement>();
                // The loop always reads at least one frame. A command that answers once yields a
                // single element, which is why callers use Single().
                do
                {
                    responses.Add(Receive());
                }
                while (State(responses.Last()) == "Progress");
                return responses;
            }

            /// <summary>
            /// Waits until the command thread has finished its last command (it sets mStop once done),
            /// then sends Stop and returns the exit code.
            /// </summary>
            internal int Stop()
            {
                // The private field name must match. After a rename GetField returns null and the
                // lambda below throws NullReferenceException. The cast needs a bool field.
                FieldInfo stop = typeof(NamedPipeStreamsProgram).GetField("mStop", BindingFlags.NonPublic | BindingFlags.Instance);
                Assert.True(SpinWait.SpinUntil(() => (bool)stop.GetValue(program_), Patience), "the command thread did not finish");
                Send("<maillib_request><command>Stop</command></maillib_request>");
                // No response frame is read for Stop; only the exit code is checked.
                return ExitCode();
            }

            internal int ExitCode()
            {
                // Returning from Join also makes the exitCode_ written on the program thread
                // visible here.
                Assert.True(thread_.Join(Patience), "the program did not end");
                return exitCode_;
            }

            private byte[] ReadExactly(int count)
            {
                byte[] buffer = new byte[count];
                // A pipe Read may return fewer bytes than asked, so it loops until count. A count
                // of 0 returns an empty buffer without reading.
                for (int read = 0; read < count;)
                {
                    int n = response_.Read(buffer, read, count - read);
                    // 0 means the program closed its end.
                    if (n == 0)
                    {
                        throw new EndOfStreamException();
                    }
                    read += n;
                }
                return buffer;
            }

            public void Dispose()
            {
                request_.Dispose();
                response_.Dispose();
            }
        }

        private static string State(XmlElement response)
        {
            // A missing state child makes SelectSingleNode return null, and this throws
            // NullReferenceException.
            return response.SelectSingleNode("state").InnerText;
        }

        private static string Text(XmlNode node, string xpath)
        {
            XmlNode found = node.SelectSingleNode(xpath);
            // null when nothing matches, so tests can assert that an element is absent.
            return found == null ? null : found.InnerText;
        }

        /// <summary>
        /// Values are joined without XML escaping, so none may contain '&lt;' or '&amp;'. kind
        /// fills endpoint_kind: "source" or "destination".
        /// </summary>
        private static string EwsParams(string url, string user, string password, bool multiUser, string kind)
        {
            return "<url>" + url + "</url><version>Exchange2013_SP1</version><exo_module_path/>" +
                "<trust_any_certificate>false</trust_any_certificate><download_recoverable_items>false</download_recoverable_items>" +
                "<username>" + user + "</username><password>" + password + "</password><user_guid/>" +
                "<multi_user>" + (multiUser ? "true" : "false") + "</multi_user>" +
                "<oauth2_access_token/><oauth2_refresh_token/><oauth2_client_id/><oauth2_client_secret/>" +
                "<ps_oauth2_access_token/><ps_oauth2_refresh_token/><graph_oauth2_access_token/><graph_oauth2_refresh_token/>" +
                "<endpoint_kind>" + kind + "</endpoint_kind><domain/>";
        }

        /// <summary>
        /// logsDir goes into the XML unescaped as well.
        /// </summary>
        private static string Connect(string logsDir, string sourceConfig)
        {
            return "<maillib_request><command>Connect</command><params><app_id/><app_version/><support_company/>" +
                "<logs_dir>" + logsDir + "</logs_dir><log_level>INFO</log_level>" +
                "<skip_undocumented_folders>true</skip_undocumented_folders><task_id>7</task_id><task_name>pipe</task_name>" +
                "<is_run_time>false</is_run_time><source_config>" + sourceConfig + "</source_config></params></maillib_request>";
        }

        /// <summary>
        /// The defaults match the alice account made by NewStoreWithMail. The password "wrong" or
        /// multiUser true turns this into a failing connect.
        /// </summary>
        private static string ConnectEws(string logsDir, string url, string password = "secret", bool multiUser = false)
        {
            return Connect(logsDir, "<type>EWS</type>" + EwsParams(url, "alice@example.com", password, multiUser, "source") +
                "<download_mode>download_mailbox_items</download_mode>");
        }

        /// <summary>
        /// Only Alice is selected, so a run result holds one mailbox_result. Tests insert filters
        /// in front of the one download_public_folders tag.
        /// </summary>
        private static string Download(string destConfig)
        {
            return "<maillib_request><command>Download</command><params><dest_config>" + destConfig + "</dest_config>" +
                "<download_public_folders>false</download_public_folders>" +
                "<mailboxes_selection_kind>selected_mailboxes</mailboxes_selection_kind><mailboxes><mailbox><name>Alice</name>" +
                "<smtp_address>alice@example.com</smtp_address><password/><recipient_type>UserMailbox</recipient_type><user_guid/>" +
                "</mailbox></mailboxes></params></maillib_request>";
        }

        /// <summary>
        /// A store with alice (one mail in her Inbox) and bob, both with passwords.
        /// </summary>
        private static string NewStoreWithMail(string host)
        {
            string url = TestEnvironment.NewEwsStore(host, "alice@example.com:secret", "bob@example.com:bobpw");
            ExchangeService service = TestEnvironment.EwsLogin(url, "alice@example.com", "secret");
            EmailMessage message = new EmailMessage(service) { Subject = "Pipe test mail", Body = new MessageBody(BodyType.Text, "Hello") };
            message.ToRecipients.Add("alice@example.com");
            // Saved straight into the Inbox, so the store holds exactly one item to download.
            message.Save(new FolderId(WellKnownFolderName.Inbox));
            return url;
        }

        [Fact]
        public void InitConnectGetMailboxesDownloadToXmlAndStop()
        {
            string url = NewStoreWithMail("pipe-xml");
            string logs = TestEnvironment.NewTempDir("pipe-logs");
            string output = TestEnvironment.NewTempDir("pipe-xml-out");
            try
            {
                using (FrontEnd frontEnd = new FrontEnd())
                {
                    // Under Mono the registry lookups find nothing, so Init reports the missing packages.
                    XmlElement init = frontEnd.Run("<maillib_request><command>Init</command></maillib_request>").Single();
                    Assert.Equal("Init", Text(init, "command"));
                    // When Init completes there may be no error_description, and the short-circuit
                    // keeps StartsWith off a null.
                    Assert.True(State(init) == "Complete" || Text(init, "error_description").StartsWith("Required software must be installed: "));

                    List<XmlElement> connect = frontEnd.Run(ConnectEws(logs, url));
                    // The first Connect frame is the Progress message; the last one is the result.
                    Assert.Equal("Checking credentials...", Text(connect.First(), "progress_information/message"));
                    Assert.Equal("Complete", State(connect.Last()));
                    Assert.False(string.IsNullOrEmpty(Text(connect.Last(), "brametra_version")));

                    XmlElement mailboxes = frontEnd.Run("<maillib_request><command>GetMailboxes</command></maillib_request>").Single();
                    Assert.Equal("Complete", State(mailboxes));
                    // Sorted because the listing order is not fixed. bob is listed even though
                    // only Alice is downloaded.
                    Assert.Equal(new[] { "alice@example.com", "bob@example.com" },
                        mailboxes.SelectNodes("mailboxes/mailbox/smtp_address").Cast<XmlNode>().Select(n => n.InnerText).OrderBy(s => s));

                    List<XmlElement> download = frontEnd.Run(Download(
                        "<type>XML</type><path>" + output + "</path><replace_property_values>false</replace_property_values>"));
                    // Searched over all frames, since the message may arrive in any Progress
                    // frame.
                    Assert.Contains(download, r => Text(r, "progress_information/message") == "Alice items have been downloaded.");
                    Assert.Contains(download, r => Text(r, "progress_information/folder/subfolders/folder[@display_name='Inbox']/items/@saved") == "1");
                    XmlElement done = download.Last();
                    Assert.Equal("Complete", State(done));
                    Assert.Equal("Alice", Text(done, "run_result/mailboxes_results/mailbox_result/name"));
                    Assert.Equal("1", Text(done, "run_result/mailboxes_results/mailbox_result/items_downloaded"));
                    // A clean run carries no notification at any depth.
                    Assert.Empty(done.SelectNodes("run_result//notification").Cast<XmlNode>());
                    Assert.True(File.Exists(Text(done, "run_result/reference_data/log_file")));

                    // Exactly one XML file, in a folder named after the Inbox.
                    string saved = Directory.GetFiles(Path.Combine(output, "Inbox"), "*.xml").Single();
                    Assert.Contains("<Subject>Pipe test mail</Subject>", File.ReadAllText(saved));

                    Assert.Equal(0, frontEnd.Stop());
                }
            }
            finally
            {
                Directory.Delete(logs, true);
                Directory.Delete(output, true);
            }
        }

        /// <summary>
        /// The CSV destination switches the copier to headers only; the EWS destination is parsed as a
        /// destination endpoint and takes its app id from the copier that Connect made.
        /// </summary>
        [Theory]
        [InlineData("CSV")]
        [InlineData("EWS")]
        public void DownloadWritesToTheDestination(string type)
        {
            // The host includes the type, so the CSV and EWS cases each get their own store.
            string url = NewStoreWithMail("pipe-dest-" + type.ToLowerInvariant());
            string logs = TestEnvironment.NewTempDir("pipe-logs");
            string output = TestEnvironment.NewTempDir("pipe-dest-out");
            try
            {
                using (FrontEnd frontEnd = new FrontEnd())
                {
                    Assert.Equal("Complete", State(frontEnd.Run(ConnectEws(logs, url)).Last()));

                    string dest = type == "CSV"
                        ? "<type>CSV</type><path>" + output + "</path>"
                        : "<type>EWS</type>" + EwsParams(url, "bob@example.com", "bobpw", false, "destination");
                    List<XmlElement> download = frontEnd.Run(Download(dest));
                    XmlElement done = download.Last();
                    // The whole response is the failure message, so an error shows its
                    // description.
                    Assert.True(State(done) == "Complete", done.OuterXml);
                    Assert.Equal("1", Text(done, "run_result/mailboxes_results/mailbox_result/items_downloaded"));

                    if (type == "CSV")
                    {
                        // Headers only: the copier reports items found rather than copied.
                        Assert.Contains(download, r => Text(r, "progress_information/message") == "Completed folder Inbox. 1 items were found.");
                        string[] rows = File.ReadAllLines(Path.Combine(output, "alice@example.com-items.csv"));
                        // One header row plus one row for the single mail.
                        Assert.Equal(2, rows.Length);
                        Assert.Contains("Pipe test mail", rows[1]);
                    }
                    else
                    {
                        ExchangeService bob = TestEnvironment.EwsLogin(url, "bob@example.com", "bobpw");
                        // Ten is ample; Single then demands that exactly one item arrived.
                        FindItemsResults<Item> found = bob.FindItems(WellKnownFolderName.Inbox, new ItemView(10));
                        Assert.Equal("Pipe test mail", found.Items.Single().Subject);
                    }

                    Assert.Equal(0, frontEnd.Stop());
                }
            }
            finally
            {
                Directory.Delete(logs, true);
                Directory.Delete(output, true);
            }
        }

        /// <summary>
        /// A date filter in the Download request ("yyyyMMdd HH:mm:ss") reaches the copier: a Received-after
        /// date past the mail's leaves nothing to copy.
        /// </summary>
        [Fact]
        public void DownloadFilterNarrowsTheCopy()
        {
            string url = NewStoreWithMail("pipe-filter");
            string logs = TestEnvironment.NewTempDir("pipe-logs");
            string output = TestEnvironment.NewTempDir("pipe-filter-out");
            try
            {
                using (FrontEnd frontEnd = new FrontEnd())
                {
                    Assert.Equal("Complete", State(frontEnd.Run(ConnectEws(logs, url)).Last()));

                    // The filter is spliced in before download_public_folders. This relies on
                    // Download emitting that tag once.
                    string request = Download("<type>XML</type><path>" + output + "</path><replace_property_values>false</replace_property_values>")
                        .Replace("<download_public_folders>", "<filters><filter name=\"Received\"><after>" +
                            DateTime.Now.AddDays(1).ToString("yyyyMMdd HH:mm:ss") + "</after></filter></filters><download_public_folders>");
                    XmlElement done = frontEnd.Run(request).Last();
                    Assert.True(State(done) == "Complete", done.OuterXml);
                    Assert.Equal("0", Text(done, "run_result/mailboxes_results/mailbox_result/items_downloaded"));
                    // The search covers all directories, so no item file exists in any folder.
                    Assert.Empty(Directory.GetFiles(output, "*.xml", SearchOption.AllDirectories));

                    Assert.Equal(0, frontEnd.Stop());
                }
            }
            finally
            {
                Directory.Delete(logs, true);
                Directory.Delete(output, true);
            }
        }

        /// <summary>
        /// A failed copy is reported as Error with the partial run_result, whose per-mailbox notification
        /// carries the status mapped from MailboxResultStatus; the program keeps serving until Stop.
        /// </summary>
        [Fact]
        public void FailedDownloadReportsErrorWithTheRunResult()
        {
            string url = NewStoreWithMail("pipe-pst-dest");
            string logs = TestEnvironment.NewTempDir("pipe-logs");
            string output = TestEnvironment.NewTempDir("pipe-pst-out");
            try
            {
                using (FrontEnd frontEnd = new FrontEnd())
                {
                    Assert.Equal("Complete", State(frontEnd.Run(ConnectEws(logs, url)).Last()));

                    // A PST destination with empty password and network fields. It fails at the
                    // native library.
                    XmlElement done = frontEnd.Run(Download("<type>PST</type><local_path>" + output + "</local_path><pst_password/>" +
                        "<network_path/><network_username/><network_password/><network_domain/>")).Last();
                    Assert.Equal("Error", State(done));
                    Assert.Contains("Brametra.DataAccess.PST.Native.dll", Text(done, "error_description"));
                    XmlNode notification = done.SelectSingleNode("run_result/mailboxes_results/mailbox_result/notifications/notification");
                    Assert.Equal("error", Text(notification, "status"));
                    // The mailbox notification repeats the top-level error text exactly.
                    Assert.Equal(Text(done, "error_description"), Text(notification, "text"));

                    // The program still serves after a failed copy and ends with 0 on Stop.
                    Assert.Equal(0, frontEnd.Stop());
                }
            }
            finally
            {
                Directory.Delete(logs, true);
                Directory.Delete(output, true);
            }
        }

        /// <summary>
        /// A connect that fails answers Error (with the library's error code when it has one), and the
        /// idle copier then lets Stop end the program with 0. An IMAP source stops at the licence check.
        /// </summary>
        [Theory]
        [InlineData("password", "Invalid username or password.", null)]
        [InlineData("multi_user", "Mailbox exists.", "ErrorExistentMailbox")]
        [InlineData("imap", "UnlockComponent: the component is not unlocked. No licence is held, so the unlock code is not accepted.", null)]
        public void FailedConnectReportsError(string failure, string description, string responseCode)
        {
            // Underscores become dashes so the URL host carries none. The store has only alice.
            string url = TestEnvironment.NewEwsStore("pipe-connect-" + failure.Replace("_", "-"), "alice@example.com:secret");
            string logs = TestEnvironment.NewTempDir("pipe-logs");
            try
            {
                using (FrontEnd frontEnd = new FrontEnd())
                {
                    // The IMAP case expects the licence error, so port 1 is never reached.
                    string request = failure == "password" ? ConnectEws(logs, url, "wrong")
                        : failure == "multi_user" ? ConnectEws(logs, url, multiUser: true)
                        : Connect(logs, "<type>IMAP</type><url>127.0.0.1</url><security>None</security><port>1</port>" +
                            "<username>source@localhost</username><password>source-pass</password><oauth2_access_token/><oauth2_refresh_token/>");
                    XmlElement done = frontEnd.Run(request).Last();
                    Assert.Equal("Error", State(done));
                    Assert.Equal("Connect", Text(done, "command"));
                    Assert.Equal(description, Text(done, "error_description"));
                    // A null responseCode means the element must be absent.
                    Assert.Equal(responseCode, Text(done, "response_code"));

                    Assert.Equal(0, frontEnd.Stop());
                }
            }
            finally
            {
                Directory.Delete(logs, true);
            }
        }

        [Theory]
        [InlineData("<hello/>")]
        [InlineData("not xml")]
        public void BadRequestIsAnsweredAndEndsTheProgram(string request)
        {
            // Run is not usable here because the answer has no state element.
            using (FrontEnd frontEnd = new FrontEnd())
            {
                frontEnd.Send(request);
                Assert.Equal("<maillib_response><error>Bad request</error></maillib_response>", frontEnd.Receive().OuterXml);
                // A bad request ends the program with 1 without any Stop.
                Assert.Equal(1, frontEnd.ExitCode());
            }
        }
    }
}
