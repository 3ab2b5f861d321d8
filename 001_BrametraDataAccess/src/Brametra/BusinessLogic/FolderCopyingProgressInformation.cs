using System.Collections.Generic;

namespace Brametra.BusinessLogic
{
    /// <summary>
    /// Copying progress for one folder. Every change to a count is passed on to the parent's
    /// Subtree total, so each ancestor's Subtree values always cover all its descendants.
    /// </summary>
    public class FolderCopyingProgressInformation
    {
        public FolderProgressState State
        {
            get;
            set;
        }

        public Dictionary<string, FolderCopyingProgressInformation> SubFolders
        {
            get
            {
                return subfolders_;
            }
        }

        public int ChildFolderCount
        {
            get;
            set;
        }

        public int TotalItemCount
        {
            get
            {
                return totalItemCount_;
            }
            set
            {
                // Only the difference is passed up. For example, setting 10 and then 15 adds 10
                // and then 5 to the parent, and the parent passes the same amounts on to its own
                // parent.
                if (parent_ != null)
                    parent_.SubtreeTotalItemCount += value - totalItemCount_;
                totalItemCount_ = value;
            }
        }

        public int MatchedItemCount
        {
            get
            {
                return matchedItemCount_;
            }
            set
            {
                if (parent_ != null)
                    parent_.SubtreeMatchedItemCount += value - matchedItemCount_;
                matchedItemCount_ = value;
            }
        }

        public int ReadItemCount
        {
            get
            {
                return readItemCount_;
            }
            set
            {
                if (parent_ != null)
                    parent_.SubtreeReadItemCount += value - readItemCount_;
                readItemCount_ = value;
            }
        }

        public int SavedItemCount
        {
            get
            {
                return savedItemCount_;
            }
            set
            {
                if (parent_ != null)
                    parent_.SubtreeSavedItemCount += value - savedItemCount_;
                savedItemCount_ = value;
            }
        }

        public int SkippedItemCount
        {
            get
            {
                return skippedItemCount_;
            }
            set
            {
                if (parent_ != null)
                    parent_.SubtreeSkippedItemCount += value - skippedItemCount_;
                skippedItemCount_ = value;
            }
        }

        public string DisplayName
        {
            get;
            set;
        }

        /// <summary>
        /// The total for the descendants only; the folder's own TotalItemCount is not part of it.
        /// It changes only through child updates.
        /// </summary>
        public int SubtreeTotalItemCount
        {
            get
            {
                return subtreeTotalItemCount_;
            }
            private set
            {
                // This passes each change on up to the root, so every ancestor gets it once.
                if (parent_ != null)
                    parent_.SubtreeTotalItemCount += value - subtreeTotalItemCount_;
                subtreeTotalItemCount_ = value;
            }
        }

        public int SubtreeMatchedItemCount
        {
            get
            {
                return subtreeMatchedItemCount_;
            }
            private set
            {
                if (parent_ != null)
                    parent_.SubtreeMatchedItemCount += value - subtreeMatchedItemCount_;
                subtreeMatchedItemCount_ = value;
            }
        }

        public int SubtreeReadItemCount
        {
            get
            {
                return subtreeReadItemCount_;
            }
            private set
            {
                if (parent_ != null)
                    parent_.SubtreeReadItemCount += value - subtreeReadItemCount_;
                subtreeReadItemCount_ = value;
            }
        }

        public int SubtreeSavedItemCount
        {
            get
            {
                return subtreeSavedItemCount_;
            }
            private set
            {
                if (parent_ != null)
                    parent_.SubtreeSavedItemCount += value - subtreeSavedItemCount_;
                subtreeSavedItemCount_ = value;
            }
        }

        public int SubtreeSkippedItemCount
        {
            get
            {
                return subtreeSkippedItemCount_;
            }
            private set
            {
                if (parent_ != null)
                    parent_.SubtreeSkippedItemCount += value - subtreeSkippedItemCount_;
                subtreeSkippedItemCount_ = value;
            }
        }

        /// <summary>
        /// Children are keyed by name, so two subfolders with the same key cannot both be tracked.
        /// </summary>
        private Dictionary<string, FolderCopyingProgressInformation> subfolders_ = new Dictionary<string, FolderCopyingProgressInformation>();
        private FolderCopyingProgressInformation parent_ = null;
        private int totalItemCount_ = 0;
        private int matchedItemCount_ = 0;
        private int readItemCount_ = 0;
        private int savedItemCount_ = 0;
        private int skippedItemCount_ = 0;
        
        private int subtreeTotalItemCount_ = 0;
        private int subtreeMatchedItemCount_ = 0;
        private int subtreeReadItemCount_ = 0;
        private int subtreeSavedItemCount_ = 0;
        private int subtreeSkippedItemCount_ = 0;

        /// <summary>
        /// The parent is fixed here and cannot be changed, so each folder reports to one parent for
        /// its whole life. A null parent makes this a root.
        /// </summary>
        public FolderCopyingProgressInformation(FolderCopyingProgressInformation parent)
        {
            parent_ = parent;
        }

        public FolderCopyingProgressInformation(FolderCopyingProgressInformation parent, string displayName) : this(parent)
        {
            this.DisplayName = displayName;
            this.State = FolderProgressState.None;
        }
    }
}
