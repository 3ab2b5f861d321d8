using System.Collections.Generic;
using System.Text;

namespace Brametra.BusinessLogic
{
    /// <summary>
    /// Progress of a copy run, handed to the progress listener with every message. One instance
    /// lives for the whole run: Root is the folder tree of the mailbox being copied now, the
    /// counters cover the whole run.
    /// </summary>
    public class CopyingProgressInformation
    {
        public string Message
        {
            get;
            set;
        }

        public string DetailMessage
        {
            get;
            set;
        }

        /// <summary>
        /// True when the listener needs only the two message texts, not the counters or the tree.
        /// </summary>
        public bool SendMessageOnly
        {
            get;
            set;
        }

        /// <summary>
        /// The folder tree of the current mailbox; null until ResetRoot or MakeNewAttempt creates
        /// it.
        /// </summary>
        public FolderCopyingProgressInformation Root
        {
            get;
            set;
        }

        /// <summary>
        /// Mailbox counts of the run under the keys "total", "processed" and "failed".
        /// </summary>
        public Dictionary<string, int> MailboxesCounters
        {
            get
            {
                return mailboxesCounters_;
            }
        }

        /// <summary>
        /// Amounts read from the source under the keys "bytes" and "items".
        /// </summary>
        public Dictionary<string, long> DataDownloaded
        {
            get
            {
                return dataDownloaded_;
            }
        }

        public int TotalItemsReceived
        {
            get;
            set;
        }

        private Dictionary<string, int> mailboxesCounters_ = new Dictionary<string, int>();
        private Dictionary<string, long> dataDownloaded_ = new Dictionary<string, long>();

        public CopyingProgressInformation()
        {
            ClearMailboxesCouinters();
            ClearDataDownloaded();
        }

        public void ClearMailboxesCouinters()
        {
            mailboxesCounters_["total"] = 0;
            mailboxesCounters_["processed"] = 0;
            mailboxesCounters_["failed"] = 0;
        }

        public void ClearDataDownloaded()
        {
            dataDownloaded_["bytes"] = 0;
            dataDownloaded_["items"] = 0;
        }

        /// <summary>
        /// Starts a new folder tree for the next mailbox; the caller sets its DisplayName.
        /// </summary>
        public void ResetRoot()
        {
            Root = new FolderCopyingProgressInformation(null);
        }

        /// <summary>
        /// Starts a new folder tree for a new copy attempt; the caller sets its DisplayName.
        /// </summary>
        public void MakeNewAttempt()
        {
            ResetRoot();
        }

        public string GetSummary()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("------------------------------");
            sb.AppendLine("Summary");
            sb.AppendLine("------------------------------");
            sb.AppendLine(string.Format("Mailboxes: {0} processed, {1} failed of {2}",
                mailboxesCounters_["processed"], mailboxesCounters_["failed"], mailboxesCounters_["total"]));
            sb.AppendLine(string.Format("Downloaded: {0} items, {1} bytes", dataDownloaded_["items"], dataDownloaded_["bytes"]));
            sb.AppendLine("------------------------------");
            sb.Append(GetSummaryForFolder(Root));

            return sb.ToString();
        }

        /// <summary>
        /// The block for one mailbox: its totals, then one line per folder of its tree. A mailbox
        /// whose tree was never created gives an empty text.
        /// </summary>
        public string GetSummaryForFolder(FolderCopyingProgressInformation fpi)
        {
            if (fpi == null)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();

            sb.AppendLine("Mailbox: " + fpi.DisplayName);
            sb.AppendLine("Total items count: " + (fpi.TotalItemCount + fpi.SubtreeTotalItemCount).ToString());
            sb.AppendLine("Saved items count: " + (fpi.SavedItemCount + fpi.SubtreeSavedItemCount).ToString());
            sb.AppendLine("Skipped items count: " + (fpi.SkippedItemCount + fpi.SubtreeSkippedItemCount).ToString());
            sb.AppendLine("Folders:");
            AppendFolderLines(sb, fpi, 1, true);
            sb.AppendLine();

            return sb.ToString();
        }

        /// <summary>
        /// The folder tree of the current mailbox, one folder a line with its item count.
        /// </summary>
        public string GetFolderList()
        {
            StringBuilder sb = new StringBuilder();
            if (Root != null)
            {
                sb.AppendLine(Root.DisplayName);
                AppendFolderLines(sb, Root, 1, false);
            }

            return sb.ToString();
        }

        private void AppendFolderLines(StringBuilder sb, FolderCopyingProgressInformation fpi, int level, bool withCounts)
        {
            string indent = new string(' ', 2 * level);
            foreach (FolderCopyingProgressInformation sfpi in fpi.SubFolders.Values)
            {
                if (withCounts)
                {
                    sb.AppendLine(string.Format("{0}{1}: {2} saved, {3} skipped of {4}", indent, sfpi.DisplayName,
                        sfpi.SavedItemCount, sfpi.SkippedItemCount, sfpi.TotalItemCount));
                }
                else
                {
                    sb.AppendLine(string.Format("{0}{1} ({2} items)", indent, sfpi.DisplayName, sfpi.TotalItemCount));
                }

                AppendFolderLines(sb, sfpi, level + 1, withCounts);
            }
        }
    }
}
