using System.Collections.Generic;
using System.Text;

namespace Brametra.BusinessLogic
{
    /// <summary>
    /// Comparison results for a whole run; the summary covers only the direct children of Root, not
    /// deeper folders.
    /// </summary>
    public class ComparisonProgressInformation
    {
        public FolderComparisonProgressInformation Root = new FolderComparisonProgressInformation("Root Mailbox Folder", "Root Mailbox Folder");

        public string Message
        {
            get;
            set;
        }

        public string GetSummary()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("------------------------------");
            sb.AppendLine("Summary");
            sb.AppendLine("------------------------------");
            foreach (var pi in Root.SubFolders)
            {
                sb.AppendLine("------------------------------");
                sb.Append(GetSummaryForFolder(pi));
            }

            return sb.ToString();
        }

        private string GetSummaryForFolder(FolderComparisonProgressInformation fpi)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Source folder: " + fpi.SourceDisplayName);
            sb.AppendLine("Destination folder: " + fpi.DestDisplayName);
            sb.AppendLine("Source items count: " + fpi.FoundSourceItemCount.ToString());
            sb.AppendLine("Destination items count: " + fpi.FoundDestItemCount.ToString());
            sb.AppendLine("Equal items count: " + fpi.EqualItemsCount.ToString());
            sb.AppendLine("Missed in Destination items count: " + fpi.MissedInDestinationItemCount.ToString());
            sb.AppendLine("Missed in Source items count: " + fpi.MissedInSourceItemCount.ToString());
            // Each entry in Items is one item that was found to differ, so the count of entries is
            // the number of different items.
            sb.AppendLine("Different items count: " + fpi.Items.Count.ToString());
            sb.AppendLine();

            return sb.ToString();
        }
    }

    /// <summary>
    /// Comparison counts for one folder. Its counts are plain values: nothing adds them up into the
    /// parent.
    /// </summary>
    public class FolderComparisonProgressInformation
    {
        public FolderProgressState State
        {
            get;
            set;
        }

        public List<FolderComparisonProgressInformation> SubFolders
        {
            get
            {
                return subfolders_;
            }
        }

        public List<ItemComparisonProgressInformation> Items
        {
            get
            {
                return items_;
            }
        }

        public int ChildFolderCount
        {
            get;
            set;
        }

        public int TotalItemCount
        {
            get;
            set;
        }

        public int FoundSourceItemCount
        {
            get;
            set;
        }

        public int FoundDestItemCount
        {
            get;
            set;
        }

        public int MissedInDestinationItemCount
        {
            get;
            set;
        }

        public int MissedInSourceItemCount
        {
            get;
            set;
        }

        public int EqualItemsCount
        {
            get;
            set;
        }

        public string SourceDisplayName
        {
            get;
            set;
        }

        public string DestDisplayName
        {
            get;
            set;
        }

        /// <summary>
        /// New subfolders are appended at the end, so the last one is the folder being compared
        /// now; it is null when there are none.
        /// </summary>
        public FolderComparisonProgressInformation LastSubFolder
        {
            get
            {
                if (subfolders_.Count > 0)
                    return subfolders_[subfolders_.Count - 1];
                else
                    return null;
            }
        }

        private List<FolderComparisonProgressInformation> subfolders_ = new List<FolderComparisonProgressInformation>();
        private List<ItemComparisonProgressInformation> items_ = new List<ItemComparisonProgressInformation>();

        public FolderComparisonProgressInformation()
        {
        }

        public FolderComparisonProgressInformation(string sourceDisplayName) : this()
        {
            SourceDisplayName = sourceDisplayName;
            this.State = FolderProgressState.InProcess;
        }

        public FolderComparisonProgressInformation(string sourceDisplayName, string destDisplayName) : this()
        {
            SourceDisplayName = sourceDisplayName;
            DestDisplayName = destDisplayName;
            this.State = FolderProgressState.InProcess;
        }

        public void AddSubFolder(FolderComparisonProgressInformation fpi)
        {
            subfolders_.Add(fpi);
        }

        internal void AddItem(ItemComparisonProgressInformation ipi)
        {
            items_.Add(ipi);
        }
    }
}
