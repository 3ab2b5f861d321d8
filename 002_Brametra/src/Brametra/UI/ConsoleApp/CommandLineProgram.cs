/*
 * Runs a console front end that parses command-line arguments, then lists mailboxes, copies mail
 * from a source to a destination, or compares the two, returning 0 on success and 1 on failure.
 * Main registers a console control handler, checks the license, and switches output to UTF-8 with
 * a hidden cursor around _Main, restoring both after it returns. _Main copies the parsed options
 * into static fields that FindMailboxes, Export and the progress callbacks share. The copier in
 * mCopier is created by FindMailboxes or Export and stopped by the control handler. Every progress
 * callback clears, fills and redraws the shared RenderBuffer.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Authentication;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Brametra.BusinessLogic;
using Brametra.DataAccess.Common;

namespace Brametra.UI.ConsoleApp
{
  internal static class CommandLineProgram
  {
		/// <summary>
		/// Values match the Windows console control event codes passed to a handler registered with
		/// SetConsoleCtrlHandler.
		/// </summary>
		private enum CtrlType
		{
			CTRL_C_EVENT = 0,
			CTRL_BREAK_EVENT = 1,
			CTRL_CLOSE_EVENT = 2
		};

		/// <summary>
		/// Created in _Main; every progress callback writes into it, so it must exist before Export
		/// or Compare runs.
		/// </summary>
		private static RenderBuffer buffer_ = null;

		[DllImport("Kernel32")]
		private static extern bool SetConsoleCtrlHandler(SetConsoleCtrlEventHandler handler, bool add);
		private delegate bool SetConsoleCtrlEventHandler(CtrlType sig);
		private static SetConsoleCtrlEventHandler ctrlHandler_ = null;

		internal static int Main(string[] args)
		{
			// The delegate passed here is kept in a static field so the garbage collector does
			// not reclaim it while native code still holds it.
			ctrlHandler_ = new SetConsoleCtrlEventHandler(Handler);
			SetConsoleCtrlHandler(ctrlHandler_, true);

			// An expired license ends the program before the encoding or cursor is changed, so
			// nothing needs restoring.
			LicenseChecker lc = new LicenseChecker();
			if (lc.IsLicenseExpired())
			{
				Console.WriteLine("This version of ScramGet has expired.");
				return 1;
			}

			Encoding encoding = Console.OutputEncoding;
			Console.OutputEncoding = Encoding.UTF8;

			_ChangeCursorVisibily(false);

			int status = _Main(args);

			Console.OutputEncoding = encoding;

			_ChangeCursorVisibily(true);

			return status;
		}

		/// <summary>
		/// Ctrl+C, Ctrl+Break and console close all stop any running copier, then block this
		/// handler thread for 60 seconds before returning false, which passes the signal on to the
		/// next handler, by default process termination.
		/// </summary>
		static bool Handler(CtrlType signal)
		{
			switch (signal)
			{
				case CtrlType.CTRL_BREAK_EVENT:
				case CtrlType.CTRL_C_EVENT:
				case CtrlType.CTRL_CLOSE_EVENT:
					if (mCopier != null)
					{
						mCopier.Stop();
					}

					System.Threading.Thread.Sleep(60000);
					return false;

				default:
					return false;
			}
		}

		/// <summary>
		/// Setting cursor visibility can throw when there is no real console; the exception is
		/// swallowed and the cursor is left as it was.
		/// </summary>
		static private void _ChangeCursorVisibily(bool visible)
		{
			try
			{
				Console.CursorVisible = visible;
			}
			catch
			{
			}
		}

		internal static int _Main(string[] args)
		{
			// The buffer is at least 3000 rows by 120 columns, and the render buffer is sized from
			// it. A progress bar ending at column 35 plus the count text fits within that width.
			// Output redirected to a file or pipe has no buffer: the render buffer takes that size.
			if (!Console.IsOutputRedirected && Console.BufferHeight < 3000)
			{
				Console.BufferHeight = 3000;
			}

			if (!Console.IsOutputRedirected && Console.BufferWidth < 120)
			{
				Console.BufferWidth = 120;
			}

			buffer_ = Console.IsOutputRedirected ? new RenderBuffer(3000, 120) : new RenderBuffer(Console.BufferHeight, Console.BufferWidth);

			CommandLineParser parser = new CommandLineParser();

			try
			{
				// A false result from Parse and a BrametraFormatException both end with status 1;
				// only the format error prints a message here.
				if (! parser.Parse(args))
				{
					return 1;
				}
			}
			catch (BrametraFormatException ex)
			{
				Console.WriteLine(ex.Message);
				return 1;
			}

			mTaskNumber = parser.TaskNumber;
			mVerboseOutput = parser.VerboseOutput;
			// A missing or empty log directory falls back to the default from FileUtils.
			mLogDir = string.IsNullOrEmpty(parser.LogDir) ? FileUtils.GetBrametraLogDir() : parser.LogDir;
			mDownloadMainMailbox = parser.DownloadMainMailbox;
			mDownloadArchiveMailbox = parser.DownloadArchiveMailbox;
			mDownloadPublicFolders = parser.DownloadPublicFolders;

			BrametraConfig sourceConfig = parser.SourceConfig;
			// Mailbox listing and selection apply only to EWS sources; other sources go straight
			// to compare or export with no names selected.
			if (sourceConfig is EwsConfig)
			{
				if (parser.GetMailboxesList)
				{
					return FindMailboxes(sourceConfig);
				}

				if (! string.IsNullOrEmpty(parser.SrcMailboxes))
				{
					// "all" is matched case-insensitively. FindMailboxes then fills
					// mSelectedMailboxes and leaves mCopier connected for Export to reuse; its
					// status is ignored, so the run continues even if the lookup failed.
					if (parser.SrcMailboxes.ToLower() == "all")
					{
						FindMailboxes(sourceConfig);
					}
					else
					{
						// Names are split on commas without trimming, so "a, b" yields "a" and "
						// b"; each becomes a UserMailbox using the name for its first two values
						// and empty strings for the rest.
						string[] names = parser.SrcMailboxes.Split(new char[]{','});
						foreach(string name in names)
						{
							mSelectedNames.Add(new UserMailbox(name, name, "", "", ""));
						}
					}
				}
			}

			BrametraConfig destConfig = parser.DestConfig;
			if (parser.Compare)
			{
				return Compare(sourceConfig, destConfig);
			}
			else
			{
				return Export(sourceConfig, destConfig);
			}
		}

		/// <summary>
		/// Replaces mSelectedMailboxes with every mailbox the source reports and prints each name.
		/// The copier it creates logs at INFO with an empty log directory and stays in mCopier.
		/// </summary>
		private static int FindMailboxes(BrametraConfig sourceConfig)
		{
			try
			{
				mSelectedMailboxes.Clear();

				mCopier = new MailCopier(mTaskNumber, string.Format("Task: {0}", mTaskNumber), "",
					BrametraLogger.LoggingLevel.INFO, "", "", "", true);
				mCopier.ConnectToSource(sourceConfig, null, false);
				Collection<UserMailbox> mailboxes;
				List<Group> groups;
				List<Group> publicFoldersGroups;
				mCopier.GetMailboxesAndGroups(out mailboxes, out groups, out publicFoldersGroups);

				foreach (UserMailbox mailbox in mailboxes)
				{
					mSelectedMailboxes.Add(mailbox);
					Console.WriteLine(mailbox.Name);
				}
			}
			catch (Exception exc)
			{
				Console.WriteLine(exc.ToString());
				return 1;
			}

			return 0;
		}

		/// <summary>
		/// Reuses a copier left by FindMailboxes so the source is connected once; otherwise it
		/// creates one whose logging follows the destination's EnableSessionLog setting.
		/// </summary>
		private static int Export(BrametraConfig sourceConfig, BrametraConfig destConfig)
		{
			try
			{
				if (mCopier == null)
				{
					mCopier = new MailCopier(mTaskNumber, string.Format("Task: {0}", mTaskNumber), mLogDir,
						destConfig.EnableSessionLog ? BrametraLogger.LoggingLevel.INFO : BrametraLogger.LoggingLevel.NONE,
						"", "", "", true);
					mCopier.ConnectToSource(sourceConfig, OnConnectProgress, false);
				}

				mCopier.DownloadMainMailbox = mDownloadMainMailbox;
				mCopier.DownloadArchiveMailbox = mDownloadArchiveMailbox;
				mCopier.DownloadPublicFolders = mDownloadPublicFolders;

			// A CSV destination gets only message headers, so the source folder tree is not built.
			if (destConfig is CsvConfig)
			{
				mCopier.BuildSourceFolderTree = false;
				mCopier.DownloadMessageHeadersOnly = true;
			}

			mCopier.MailboxesSelectionKind = mSelectedNames.Count > 0 ? "selected_mailboxes" : "all_mailboxes";

			// Named mailboxes take priority; a PST source copies without a mailbox list; otherwise
			// mSelectedMailboxes is passed, which is empty unless "all" was requested.
			if (mSelectedNames.Count > 0)
			{
				mCopier.CopyTo(destConfig, OnCopyingProgress, mSelectedNames);
			}
			else if (sourceConfig is PstConfig)
			{
				mCopier.CopyTo(destConfig, OnCopyingProgress);
			}
			else
			{
				mCopier.CopyTo(destConfig, OnCopyingProgress, mSelectedMailboxes);
			}

				if (mVerboseOutput)
				{
					// Each summary line is trimmed at the end, which also drops a carriage return
					// left by splitting CRLF text on '\n'.
					string[] lines = mCopier.GetSummary().Split(new char[]{'\n'});
					buffer_.WriteLine();
					foreach (string line in lines)
					{
						buffer_.WriteLine(line.TrimEnd());
					}
					buffer_.DrawScreen();
				}
			}
			catch (Brametra.DataAccess.Common.BrametraGmailInsecureLoginException)
			{
				// Each provider-specific login failure prints account-setting guidance and returns
				// 1; any other exception prints its full text and also returns 1.
				Console.WriteLine("Please switch on 'Allow less secure apps' at https://myaccount.google.com/security to connect to this account.");
				return 1;
			}
			catch (Brametra.DataAccess.Common.BrametraHotmailInsecureLoginException)
			{
				Console.WriteLine("Invalid username or password. Please check your login/password.\nThis error could also occur if 'Two-step verification' is on. Please 'Turn off two-step verification' at https://account.live.com/proofs/Manage.");
				return 1;
			}
			catch (Brametra.DataAccess.Common.BrametraYahooInsecureLoginException)
			{
				Console.WriteLine("Invalid username or password. Please check your login/password.\nThis error could also occur if 'Two-step verification' is on and 'Allow apps that use less secure sign in' is off.\nTo connect to this account you should:"
						+ "Disable 'Two-step verification' and enable 'Allow apps that use less secure sign in' at https://login.yahoo.com/account/security\nOR\nGenerate app password at https://login.yahoo.com/account/security/app-passwords/list and use it instead your real password.");
				return 1;
			}
			catch (Exception xeo)
			{
				Console.WriteLine(xeo.ToString());
				return 1;
			}

			return 0;
		}

		/// <summary>
		/// Mailboxes found by FindMailboxes; passed to CopyTo when no names were given and the
		/// source is not PST.
		/// </summary>
		private static Collection<UserMailbox> mSelectedMailboxes = new Collection<UserMailbox>();

		private static bool mDownloadMainMailbox = true;
		private static bool mDownloadArchiveMailbox = false;
		private static bool mDownloadPublicFolders = false;
		/// <summary>
		/// Mailboxes named on the command line; a non-empty list selects the "selected_mailboxes"
		/// mode.
		/// </summary>
		private static Collection<UserMailbox> mSelectedNames = new Collection<UserMailbox>();

		/// <summary>
		/// Connection progress replaces the whole screen with just the latest message.
		/// </summary>
		private static void OnConnectProgress(CopyingProgressInformation pi)
		{
			buffer_.Clear();
			buffer_.WriteLine(pi.Message);
			buffer_.DrawScreen();
	  }

		private static int Compare(BrametraConfig sourceConfig, BrametraConfig destConfig)
		{
			try
			{
				MailComparer comparer = new MailComparer();
				comparer.Compare(sourceConfig, destConfig, OnComparisonProgress);
				// The comparison summary uses bare newlines, which are expanded to CRLF for
				// console output.
				Console.WriteLine(comparer.GetSummary().Replace("\n", "\r\n"));
			}
			catch (Exception xeo)
			{
				Console.WriteLine(xeo.ToString());
				return 1;
			}

			return 0;
		}

		private static void OnCopyingProgress(CopyingProgressInformation pi)
		{
			// Outside verbose mode an update with neither message leaves the previous screen in
			// place instead of clearing it.
			if ((! mVerboseOutput) && string.IsNullOrEmpty(pi.Message) && string.IsNullOrEmpty(pi.DetailMessage))
			{
				return;
			}

			buffer_.Clear();
			PrintProgressInformation(pi);
			buffer_.DrawScreen();
		}

		/// <summary>
		/// The last messages are kept so they stay on screen across updates that carry none.
		/// </summary>
		private static string mOutputMessage = "";
		private static string mOutputDetailMessage = "";

		private static int mTaskNumber = 0;

		private static void PrintProgressInformation(CopyingProgressInformation pi)
		{
			// A new main message replaces both stored messages, clearing the detail if the update
			// has none; a detail alone replaces only the detail.
			if (!string.IsNullOrEmpty(pi.Message))
			{
				mOutputMessage = pi.Message;
				mOutputDetailMessage = pi.DetailMessage;
			}
			else if (!string.IsNullOrEmpty(pi.DetailMessage))
			{
				mOutputDetailMessage = pi.DetailMessage;
			}

			buffer_.WriteLine(mOutputMessage);
			buffer_.WriteLine(mOutputDetailMessage);
			if (! mVerboseOutput || (pi.Root == null))
			{
				return;
			}

			// Skipped items count as done, so 40 saved and 10 skipped of 100 shows 50 of 100.
			int savedCount = pi.Root.SubtreeSavedItemCount + pi.Root.SubtreeSkippedItemCount;
			int totalCount = pi.Root.SubtreeTotalItemCount;
			// An update with no messages gets a completed line in addition to the bar.
			if (string.IsNullOrEmpty(pi.Message) && string.IsNullOrEmpty(pi.DetailMessage))
			{
				buffer_.WriteLine(string.Format("{0}/{1} - completed", savedCount, totalCount));
			}

			DrawTextProgressBar(savedCount, totalCount);
			buffer_.WriteLine();

			int level = 0;
			PrintProgressTree(pi.Root, ref level);
		}

		/// <summary>
		/// Writes each subfolder before its own children. level rises on entry and falls on exit,
		/// so top-level subfolders get level 1 and no indent, their children level 2 and two
		/// spaces.
		/// </summary>
		private static void PrintProgressTree(FolderCopyingProgressInformation fpi, ref int level)
		{
			++level;
			string indent = new string(' ', 2 * (level - 1));
			
			FolderCopyingProgressInformation sfpi = null;
			foreach (KeyValuePair<string, FolderCopyingProgressInformation> kvp in fpi.SubFolders)
			{
				sfpi = kvp.Value;
				buffer_.WriteLine(
					string.Format("{0}{1} ({2}/{3} - completed)", indent, sfpi.DisplayName, 
						sfpi.SavedItemCount + sfpi.SkippedItemCount, sfpi.TotalItemCount));

				PrintProgressTree(sfpi, ref level);
			}

			--level;
		}

		/// <summary>
		/// Brackets sit at columns 0 and 32 with fill from column 1; the count text starts at
		/// column 35. With total 0 only the brackets and the count are written.
		/// </summary>
		private static void DrawTextProgressBar(int progress, int total)
		{
			buffer_.CursorLeft = 0;
			buffer_.Write("[");
			buffer_.CursorLeft = 32;
			buffer_.Write("]");
			buffer_.CursorLeft = 1;

			if (total != 0)
			{
				float k = (float)30 / total;
				int i = 1;
				// Draws as many '=' as the smallest integer not below k * progress; for 5 of 10, k
				// is 3 and 15 '=' fill columns 1 to 15.
				for (int j = 0; j < k * progress; j++)
				{
					buffer_.CursorLeft = i++;
					buffer_.Write("=");
				}
				// Spaces pad from the first unfilled column through column 31; at 5 of 10 that is
				// columns 16 to 31.
				for (int j = i; j <= 31; j++)
				{
					buffer_.CursorLeft = i++;
					buffer_.Write(" ");
				}
			}
			buffer_.CursorLeft = 35;
			buffer_.WriteLine(progress.ToString() + " of " + total.ToString());
		}

		private static void OnComparisonProgress(ComparisonProgressInformation pi)
		{
			buffer_.Clear();

			FolderComparisonProgressInformation root = pi.Root;

			if (! string.IsNullOrEmpty(pi.Message))
			{
				buffer_.WriteLine(pi.Message);
				buffer_.WriteLine();
			}

			RebuildProgressTree(pi.Root);

			buffer_.DrawScreen();
		}

		/// <summary>
		/// Follows only the LastSubFolder chain, one folder per depth, and writes a status block
		/// for each folder on it whose state is Completed.
		/// </summary>
		private static void RebuildProgressTree(FolderComparisonProgressInformation fpi)
		{
			FolderComparisonProgressInformation sfpi = fpi.LastSubFolder;
			while (sfpi != null)
			{
				if (sfpi.State == FolderProgressState.Completed)
				{
					WriteStatusFor(sfpi);
				}

				sfpi = sfpi.LastSubFolder;
			}
		}

		private static void WriteStatusFor(FolderComparisonProgressInformation fpi)
		{
			buffer_.WriteLine("Source folder: " + fpi.SourceDisplayName);
			buffer_.WriteLine("Destination folder: " + fpi.DestDisplayName);
			buffer_.WriteLine("Source items count: " + fpi.FoundSourceItemCount.ToString());
			buffer_.WriteLine("Destination items count: " + fpi.FoundDestItemCount.ToString());
			buffer_.WriteLine("Equal items count: " + fpi.EqualItemsCount.ToString());
			buffer_.WriteLine("Missed in Destination items count: " + fpi.MissedInDestinationItemCount.ToString());
			buffer_.WriteLine("Missed in Source items count: " + fpi.MissedInSourceItemCount.ToString());
			// The different-items figure is the number of entries in the folder's Items
			// collection.
			buffer_.WriteLine("Different items count: " + fpi.Items.Count.ToString());
			buffer_.WriteLine();
		}

		/// <summary>
		/// Read by the control handler, which stops it on Ctrl+C, Ctrl+Break or close.
		/// </summary>
		private static MailCopier mCopier = null;

		private static string mLogDir = null;

		private static bool mVerboseOutput = false;
	}
}
