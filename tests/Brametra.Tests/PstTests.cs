using System;
using System.Collections.ObjectModel;
using System.IO;

using Brametra.BusinessLogic;
using Brametra.DataAccess.Common;
using Brametra.UI.ConsoleApp;
using Xunit;

namespace Brametra.Tests
{
    /// <summary>
    /// PST files need the product's Windows native library; here a PST job is followed through the
    /// code as far as the native call, and the failure must come out of the copier unchanged.
    /// </summary>
    [Collection("Console")]
    public class PstTests
    {
        /// <summary>
        /// Parsing must succeed. The copier is built and connected on a fresh thread, which becomes
        /// its creating thread.
        /// </summary>
        private static MailCopier Connect(CommandLineParser parser, string[] args)
        {
            bool parsed;
            CommandLineTests.Run(() => parser.Parse(args), out parsed);
            Assert.True(parsed);

            MailCopier copier = null;
            TestEnvironment.OnNewThread(() =>
            {
                copier = new MailCopier(0, "Task: 0", TestEnvironment.NewTempDir("pst-log"), BrametraLogger.LoggingLevel.INFO, "", "", "", true);
                copier.ConnectToSource(parser.SourceConfig, null, false);
            });
            return copier;
        }

        [Fact]
        public void PstSourceReachesTheNativeLibrary()
        {
            // in.pst is never created; the expected failure is the missing native library.
            string dir = TestEnvironment.NewTempDir("pst-src");
            CommandLineParser parser = new CommandLineParser();
            MailCopier copier = Connect(parser, new[] { "--src_type=PST", "--src_path=" + Path.Combine(dir, "in.pst"),
                "--download_main_mailbox", "--dest_type=XML", "--dest_path=" + Path.Combine(dir, "out") });

            // OnNewThread rethrows the original exception, so the type check sees it unwrapped.
            Exception ex = Assert.ThrowsAny<Exception>(() => TestEnvironment.OnNewThread(() => copier.CopyTo(parser.DestConfig, null)));
            // IsType demands the exact type, not a subclass.
            Assert.IsType<DllNotFoundException>(ex);
            Assert.Contains("Brametra.DataAccess.PST.Native.dll", ex.Message);
        }

        [Fact]
        public void PstDestinationReachesTheNativeLibrary()
        {
            string url = TestEnvironment.NewEwsStore("pst-dest-ews", "alice@example.com:secret");
            string dir = TestEnvironment.NewTempDir("pst-dest");
            CommandLineParser parser = new CommandLineParser();
            MailCopier copier = Connect(parser, new[] { "--src_type=EWS", "--src_url=" + url, "--src_user=alice@example.com",
                "--src_password=secret", "--src_mailboxes=alice@example.com", "--download_main_mailbox",
                "--dest_type=PST", "--dest_path=" + dir });
            copier.MailboxesSelectionKind = "selected_mailboxes";

            Collection<UserMailbox> names = new Collection<UserMailbox> { new UserMailbox("alice@example.com", "alice@example.com", "", "", "") };
            Exception ex = Assert.ThrowsAny<Exception>(() => TestEnvironment.OnNewThread(() => copier.CopyTo(parser.DestConfig, null, names)));
            Assert.IsType<DllNotFoundException>(ex);
            Assert.Contains("Brametra.DataAccess.PST.Native.dll", ex.Message);
        }

        [Fact]
        public void PublicFoldersToPstTakeTheirOwnPath()
        {
            // Only the parser runs here, so the URL and paths are never opened.
            CommandLineParser parser = new CommandLineParser();
            bool parsed;
            CommandLineTests.Run(() => parser.Parse(new[] { "--src_type=EWS", "--src_url=https://localhost/EWS/Exchange.asmx", "--src_user=alice@example.com",
                "--src_password=secret", "--download_public_folders", "--dest_type=PST", "--dest_path=/tmp/pst", "--dest_public_folders_path=/tmp/pst/Shared.pst" }), out parsed);
            Assert.True(parsed);
            // The cast throws unless dest_type PST produced a PstConfig.
            Assert.Equal("/tmp/pst/Shared.pst", ((PstConfig)parser.DestConfig).PublicFoldersPath);
        }
    }
}
