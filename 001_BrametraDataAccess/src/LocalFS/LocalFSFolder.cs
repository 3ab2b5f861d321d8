using System;
using Brametra.DataAccess.Common;
using static Brametra.DataAccess.Common.BrametraWellKnownFolderName;



namespace Brametra.DataAccess.LocalFS
{
    /// <summary>
    /// Folder whose properties live in a local bag; HasSubfolders, TotalCount and UnreadCount cast
    /// bag values directly and fail if the service did not set them.
    /// </summary>
    class LocalFSFolder : BrametraFolder
    {
        private LocalFSFolderId folderId_;
        private BrametraPropertyBag propertyBag_ = new BrametraPropertyBag();

        public LocalFSFolder(BrametraDataService dataService, LocalFSFolderId folderId)
            : base(dataService)
        {
            folderId_ = folderId;
        }

        public override BrametraFolderId Id => folderId_;

        public override Boolean HasSubfolders => (Boolean)propertyBag_[BrametraFolderSchema.HasSubfolders];

        public override String DisplayName
        {
            get => (String)propertyBag_[BrametraFolderSchema.DisplayName];
            set
            {
                propertyBag_[BrametraFolderSchema.DisplayName] = value;
            }
        }
        /// <summary>
        /// An unset folder class reads as an empty string, not null.
        /// </summary>
        public override String FolderClass
        {
            get
            {
                if (propertyBag_.Contains(BrametraFolderSchema.FolderClass))
                {
                    return (String)propertyBag_[BrametraFolderSchema.FolderClass];
                }
                else
                {
                    return "";
                }
            }
            set
            {
                propertyBag_[BrametraFolderSchema.FolderClass] = value;
            }
        }
        public override int TotalCount => (int)propertyBag_[BrametraFolderSchema.TotalCount];

        public override int UnreadCount => (int)propertyBag_[BrametraFolderSchema.UnreadCount];

        /// <summary>
        /// Lookup order: an explicit bag value first, then the name carried by the id, then a guess
        /// from the display name; a folder named "Inbox" anywhere in the tree is reported as Inbox.
        /// </summary>
        public override BrametraWellKnownFolderName? WellKnownFolderName
        {
            get
            {
                if (propertyBag_.Contains(BrametraFolderSchema.WellKnownFolderName))
                {
                    return (BrametraWellKnownFolderName?)propertyBag_[BrametraFolderSchema.WellKnownFolderName];
                }
                else
                {
                    if (folderId_.WellknownFolderName == null)
                    {
                        return GetWellknownNameForFolderName(DisplayName);
                    }
                    else
                    {
                        return folderId_.WellknownFolderName;
                    }
                }
            }
        }

        public override object this[BrametraPropertyDefinition propertyDefinition]
        {
            get
            {
                return propertyBag_[propertyDefinition];
            }
        }

        internal void SetProperty(BrametraPropertyDefinition propertyDefinition, object value)
        {
            propertyBag_[propertyDefinition] = value;
        }

        /// <summary>
        /// Replaces the whole bag, so properties set earlier by SetProperty are lost.
        /// </summary>
        internal void SetPropertyBag(BrametraPropertyBag pb)
        {
            propertyBag_ = pb;
        }

        /// <summary>
        /// Reverse of the service's folder-name mapping; an empty display name means the root.
        /// </summary>
        private BrametraWellKnownFolderName? GetWellknownNameForFolderName(string displayName)
        {
            switch (displayName)
            {
                case "Calendar": return BrametraWellKnownFolderName.Calendar;
                case "Contacts": return BrametraWellKnownFolderName.Contacts;
                case "DeletedItems": return BrametraWellKnownFolderName.DeletedItems;
                case "Drafts": return BrametraWellKnownFolderName.Drafts;
                case "Inbox": return BrametraWellKnownFolderName.Inbox;
                case "Journal": return BrametraWellKnownFolderName.Journal;
                case "Notes": return BrametraWellKnownFolderName.Notes;
                case "Outbox": return BrametraWellKnownFolderName.Outbox;
                case "SentItems": return BrametraWellKnownFolderName.SentItems;
                case "Tasks": return BrametraWellKnownFolderName.Tasks;
                case "": return BrametraWellKnownFolderName.MsgFolderRoot;
                case "JunkEmail": return BrametraWellKnownFolderName.JunkEmail;
                case "SyncIssues": return BrametraWellKnownFolderName.SyncIssues;
                case "Conflicts": return BrametraWellKnownFolderName.Conflicts;
                case "LocalFailures": return BrametraWellKnownFolderName.LocalFailures;
                case "ServerFailures": return BrametraWellKnownFolderName.ServerFailures;
                case "QuickContacts": return BrametraWellKnownFolderName.QuickContacts;

            }
            return null;
        }

        public override void Delete(BrametraDeleteMode deleteMode)
        {
            throw new NotImplementedException();
        }

        public override void Empty(BrametraDeleteMode deleteMode, bool deleteSubFolders)
        {
            throw new NotImplementedException();
        }

        public override BrametraFolder Copy(BrametraFolderId destinationFolderId)
        {
            throw new NotImplementedException();
        }

        public override BrametraFolder Move(BrametraFolderId destinationFolderId)
        {
            throw new NotImplementedException();
        }
    }
}
