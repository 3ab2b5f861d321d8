using System;
using System.Linq;
using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.CSV
{
    /// <summary>
    /// A folder whose properties all live in a property bag. Count, subfolder and display name
    /// getters cast directly, so they fail if the value was never set.
    /// </summary>
    internal class CsvFolder : BrametraFolder
    {
        private CsvFolderId folderId_ = null;

        private BrametraPropertyBag propertyBag_ = new BrametraPropertyBag();

        public CsvFolder(BrametraDataService dataService, CsvFolderId folderId)
            : base(dataService)
        {
            folderId_ = folderId;
        }

        public override BrametraFolderId Id
        {
            get { return folderId_; }
        }

        public override bool HasSubfolders
        {
            get { return (bool)this.propertyBag_[BrametraFolderSchema.HasSubfolders]; }
        }

        public override string DisplayName
        {
            get
            {
                return (string)this.propertyBag_[BrametraFolderSchema.DisplayName];
            }
            set
            {
                this.propertyBag_[BrametraFolderSchema.DisplayName] = value;
            }
        }

        public override string FolderClass
        {
            get
            {
                // Returns an empty string rather than failing when no class has been set.
                if (this.propertyBag_.Contains(BrametraFolderSchema.FolderClass))
                {
                    return (string)this.propertyBag_[BrametraFolderSchema.FolderClass];
                }
                return "";
            }
            set
            {
                this.propertyBag_[BrametraFolderSchema.FolderClass] = value;
            }
        }

        public override int TotalCount
        {
            get { return (int)this.propertyBag_[BrametraFolderSchema.TotalCount]; }
        }

        public override int UnreadCount
        {
            get { return (int)this.propertyBag_[BrametraFolderSchema.UnreadCount]; }
        }

        public override BrametraWellKnownFolderName? WellKnownFolderName
        {
            // Resolved in this order: an explicit bag value, then the name on the id, then a guess
            // from the display name.
            get
            {
                if (this.propertyBag_.Contains(BrametraFolderSchema.WellKnownFolderName))
                {
                    return (BrametraWellKnownFolderName?)this.propertyBag_[BrametraFolderSchema.WellKnownFolderName];
                }

                if (this.folderId_.WellknownFolderName == null)
                {
                    // WellknownFolderName が明示的に指定されていない場合、DisplayName から割り出す
                    return GetWellknownNameForFolderName(this.DisplayName);
                }
                else
                {
                    return this.folderId_.WellknownFolderName;
                }
            }
        }

        public override object this[BrametraPropertyDefinition propertyDefinition]
        {
            get { return this.propertyBag_[propertyDefinition]; }
        }

        internal void SetProperty(BrametraPropertyDefinition propertyDefinition, object value)
        {
            this.propertyBag_[propertyDefinition] = value;
        }

        internal void SetPropertyBag(BrametraPropertyBag pb)
        {
            // Replaces the whole bag, dropping any values set earlier through SetProperty.
            propertyBag_ = pb;
        }

        /// <summary>
        /// Only exact, case-sensitive matches are mapped. An empty name maps to the root, and any
        /// other name gives null.
        /// </summary>
        private BrametraWellKnownFolderName? GetWellknownNameForFolderName(string displayName)
        {

            // Contoso 2010 が FolderType を返さないので, 以下 displayName だけで assign
            switch (displayName)
            {
                case "Calendar":
                    return BrametraWellKnownFolderName.Calendar;
                case "Contacts":
                    return BrametraWellKnownFolderName.Contacts;
                case "DeletedItems":
                    return BrametraWellKnownFolderName.DeletedItems;
                case "Drafts":
                    return BrametraWellKnownFolderName.Drafts;
                case "Inbox":
                    return BrametraWellKnownFolderName.Inbox;
                case "Journal":
                    return BrametraWellKnownFolderName.Journal;
                case "Notes":
                    return BrametraWellKnownFolderName.Notes;
                case "Outbox":
                    return BrametraWellKnownFolderName.Outbox;
                case "SentItems":
                    return BrametraWellKnownFolderName.SentItems;
                case "Tasks":
                    return BrametraWellKnownFolderName.Tasks;
                case "":
                    return BrametraWellKnownFolderName.MsgFolderRoot;
                case "JunkEmail":
                    return BrametraWellKnownFolderName.JunkEmail;
                case "SyncIssues":
                    return BrametraWellKnownFolderName.SyncIssues;
                case "Conflicts":
                    return BrametraWellKnownFolderName.Conflicts;
                case "LocalFailures":
                    return BrametraWellKnownFolderName.LocalFailures;
                case "ServerFailures":
                    return BrametraWellKnownFolderName.ServerFailures;
                case "QuickContacts":
                    return BrametraWellKnownFolderName.QuickContacts;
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
