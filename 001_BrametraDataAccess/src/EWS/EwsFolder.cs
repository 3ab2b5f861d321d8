using System;
using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.EWS
{
    /// <summary>
    /// Wraps an EWS folder and translates its members into the common folder model.
    /// </summary>
    internal class EwsFolder : BrametraFolder
    {
        private Microsoft.Exchange.WebServices.Data.Folder folder_;
        private BrametraFolderId id_;

        public override BrametraFolderId Id
        {
            get
            {
                if (id_ == null)
                {
                    // Built lazily and cached, taking whichever mailbox is selected at the first
                    // read; the mailbox is not refreshed if the selection changes later.
                    id_ = new EwsFolderId(DataService, folder_.Id, ((EwsDataService)DataService).SelectedMailbox);
                }

                return id_;
            }
        }

        public override bool HasSubfolders
        {
            get
            {
                return (folder_.ChildFolderCount > 0);
            }
        }

        public override string DisplayName
        {
            get
            {
                // Archive roots get fixed names instead of the server display name.
                if (WellKnownFolderName != null)
                {
                    if (WellKnownFolderName == BrametraWellKnownFolderName.ArchiveMsgFolderRoot)
                    {
                        return "In-Place Archive";
                    }
                }

                if (WellKnownFolderName != null)
                {
                    if (WellKnownFolderName == BrametraWellKnownFolderName.ArchiveRecoverableItemsRoot)
                    {
                        return "In-Place Archive Recoverable Items";
                    }
                }

                if (folder_.DisplayName == null)
                {
                    if (WellKnownFolderName != null)
                    {
                        return ((BrametraWellKnownFolderName)WellKnownFolderName).ToString();
                    }

                    // Last fallback when there is neither a display name nor a well-known name.
                    // String hash codes are not stable across processes, so this name can change
                    // between runs.
                    return string.Format("Folder_{0}", folder_.Id.UniqueId.GetHashCode());
                }

                return folder_.DisplayName;
            }

            set
            {
                folder_.DisplayName = value;
            }
        }

        public override string FolderClass
        {
            get
            {
                return folder_.FolderClass ?? "";
            }

            set
            {
                folder_.FolderClass = value;
            }
        }

        public override int TotalCount
        {
            get
            {
                try
                {
                    return folder_.TotalCount;
                }
                catch (Microsoft.Exchange.WebServices.Data.ServiceObjectPropertyException)
                {
                    // Return -1 to indicate that total count is not available. This happens with "Conversation Action Settings" and
                    // "Directory" folders in user's Outlook on the web mailbox.
                    return -1;
                }
            }
        }

        public override int UnreadCount
        {
            get
            {
                return folder_.UnreadCount;
            }
        }

        public override BrametraWellKnownFolderName? WellKnownFolderName
        {
            // Checked in order: the id's folder name, then the folder's own well-known name, then
            // a lookup by unique id in the data service.
            get
            {
                if (folder_.Id.FolderName != null)
                {
                    return Translater.TranslateWellKnownFolderName(folder_.Id.FolderName);
                }
                else if (folder_.WellKnownFolderName != null)
                {
                    return Translater.TranslateWellKnownFolderName(folder_.WellKnownFolderName);
                }
                else
                {
                    return ((EwsDataService)DataService).GetWellknownNameForUniqueId(folder_.Id.UniqueId);
                }
            }
        }

        public override object this[BrametraPropertyDefinition propertyDefinition]
        {
            get
            {
                return folder_[Translater.TranslatePropertyDefinition(propertyDefinition)];
            }
        }

        public override void Delete(BrametraDeleteMode deleteMode)
        {
            folder_.Delete(Translater.TranslateDeleteMode(deleteMode));
        }

        /// <summary>
        /// Emptying goes through the data service with this folder's id rather than through the EWS
        /// folder object.
        /// </summary>
        public override void Empty(BrametraDeleteMode deleteMode, bool deleteSubFolders)
        {
            DataService.EmptyFolder(this.Id, deleteMode, deleteSubFolders);
        }

        public override BrametraFolder Copy(BrametraFolderId destinationFolderId)
        {
            Microsoft.Exchange.WebServices.Data.Folder copiedFolder = folder_.Copy(Translater.TranslateFolderId(destinationFolderId));
            // Returns a new wrapper around the copy; this instance still wraps the source folder.
            return new EwsFolder((EwsDataService)DataService, copiedFolder);
        }

        public override BrametraFolder Move(BrametraFolderId destinationFolderId)
        {
            Microsoft.Exchange.WebServices.Data.Folder movedFolder = folder_.Move(Translater.TranslateFolderId(destinationFolderId));
            return new EwsFolder((EwsDataService)DataService, movedFolder);
        }

        /// <summary>
        /// Internal constructor for EWS specific access
        /// </summary>
        /// <param name="dataService"></param>
        /// <param name="folderId"></param>
        internal EwsFolder(EwsDataService dataService, BrametraFolderId folderId = null)
            : base(dataService)
        {
            // An unbound EWS folder whose id comes from the given common id, which can be null.
            folder_ = new Microsoft.Exchange.WebServices.Data.Folder(dataService.ExchangeService);
            id_ = folderId;
        }

        /// <summary>
        /// Chains to the other constructor and then replaces its placeholder folder; the cached id
        /// stays null, so Id is built from the wrapped folder.
        /// </summary>
        internal EwsFolder(EwsDataService dataService, Microsoft.Exchange.WebServices.Data.Folder folder)
            : this(dataService, (BrametraFolderId)null)
        {
            folder_ = folder;
        }
    }
}
