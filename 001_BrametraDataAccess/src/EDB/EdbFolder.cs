namespace Brametra.DataAccess.EDB
{
    using System;
    using Common;

    /// <summary>
    /// Folder backed by its own property bag, separate from the base class; values are supplied
    /// through SetProperty or SetPropertyBag.
    /// </summary>
    internal class EdbFolder : BrametraFolder
    {
        private EdbFolderId folderId_;
        private BrametraPropertyBag propertyBag_ = new BrametraPropertyBag();

        public EdbFolder(BrametraDataService dataService, EdbFolderId folderId)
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
            // HasSubfolders, TotalCount and UnreadCount have no fallback and cast directly, so
            // they must be set before they are read.
            get { return (bool)propertyBag_[BrametraFolderSchema.HasSubfolders]; }
        }

        public override string DisplayName
        {
            get { return (string)propertyBag_[BrametraFolderSchema.DisplayName]; }
            set { propertyBag_[BrametraFolderSchema.DisplayName] = value; }
        }

        public override string FolderClass
        {
            get
            {
                if (propertyBag_.Contains(BrametraFolderSchema.FolderClass))
                {
                    return (string)propertyBag_[BrametraFolderSchema.FolderClass];
                }

                // Unset folder class reads as an empty string, not null.
                return "";
            }
            set { propertyBag_[BrametraFolderSchema.FolderClass] = value; }
        }

        public override int TotalCount
        {
            get { return (int)propertyBag_[BrametraFolderSchema.TotalCount]; }
        }

        public override int UnreadCount
        {
            get { return (int)propertyBag_[BrametraFolderSchema.UnreadCount]; }
        }

        /// <summary>
        /// An explicitly stored name wins; otherwise the id's own name is used, and only when that
        /// is null is the data service asked to resolve it.
        /// </summary>
        public override BrametraWellKnownFolderName? WellKnownFolderName
        {
            get 
            {
                if (propertyBag_.Contains(BrametraFolderSchema.WellKnownFolderName))
                {
                    return (BrametraWellKnownFolderName)propertyBag_[BrametraFolderSchema.WellKnownFolderName];
                }

                if (folderId_.WellknownFolderName == null)
                {
                    return ((EdbDataService)DataService).GetWellknownNameForId(folderId_);
                }
                else
                {
                    return folderId_.WellknownFolderName;
                }
            }
        }

        public override object this[BrametraPropertyDefinition propertyDefinition]
        {
            get { return propertyBag_[propertyDefinition]; }
        }

        internal void SetProperty(BrametraPropertyDefinition propertyDefinition, object value)
        {
            propertyBag_[propertyDefinition] = value;
        }

        /// <summary>
        /// Replaces the whole bag, dropping any values set earlier through SetProperty.
        /// </summary>
        internal void SetPropertyBag(BrametraPropertyBag pb)
        {
            propertyBag_ = pb;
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
