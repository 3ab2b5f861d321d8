using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brametra.BusinessLogic;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Base of the data services: one per kind of store (EWS, IMAP, PST, EDB, local folders, CSV).
    /// The copier drives a source and a destination service through these members, and learns of
    /// saved and failed items through the delegate fields it sets.
    /// </summary>
    public abstract class BrametraDataService
    {
        internal const string HistoricalItemsFolderName = "Historical Items";
        internal const string RecoverableItemsFolderName = "Recoverable Items";
        internal const string InPlaceArchiveFolderName = "In-Place Archive";
        internal const string InPlaceArchiveRecoverableItemsFolderName = "In-Place Archive Recoverable Items";

        private BrametraConfig config_;

        /// <summary>
        /// Called with the size of each item saved to the destination.
        /// </summary>
        public Action<int> OnItemSaved;

        public Action<Exception, BrametraItem, string> OnSavingItemFailed;

        public Action<Exception, BrametraItem, string> OnReadingItemFailed;

        public Action<BrametraPropertyBag, Dictionary<BrametraPropertyDefinitionBase, string>> OnReadingItemPropertiesFailed;

        public Action<string> OnSendProgressMessage;

        public Action<int> OnItemsDownloaded;

        public Action<int> OnAttachmentsDownloaded;

        /// <summary>
        /// The bool says whether the notification is for the whole run rather than the current
        /// mailbox.
        /// </summary>
        public Action<Notification, bool> OnAddNotification;

        protected BrametraDataService(BrametraConfig config)
        {
            config_ = config;
        }

        public BrametraConfig Config
        {
            get
            {
                return config_;
            }
        }

        public BrametraLogger Logger { get; set; }

        public virtual long TotalBytesReceived { get; protected set; }

        public abstract bool IsCloudEndpoint { get; }

        public abstract bool Connect();

        public abstract bool Open();

        internal abstract bool IsOpen();

        public abstract void Close();

        public abstract void Stop();

        internal abstract BrametraFolderId NewBrametraFolderId(BrametraWellKnownFolderName folderName);

        /// <summary>
        /// Services that hold one mailbox at a time ignore the selection.
        /// </summary>
        internal virtual void SelectMailbox(BrametraMailbox mailbox)
        {
        }

        public abstract BrametraMailbox OpenMailbox();

        public abstract BrametraFindMailboxesResults FindMailboxes(IEnumerable<UserMailbox> names = null);

        public abstract BrametraFindFoldersResults FindFolders(BrametraFolderId parentFolderId, BrametraSearchFilter searchFilter, BrametraFolderView view);

        public abstract BrametraFindFoldersResults FindFolders(BrametraFolderId parentFolderId, BrametraFolderView view);

        internal virtual BrametraFindFoldersResults FindFolders(BrametraWellKnownFolderName parentFolderName, BrametraFolderView view)
        {
            return FindFolders(NewBrametraFolderId(parentFolderName), view);
        }

        public abstract BrametraFolder FindFolder(BrametraFolderId parentFolderId, BrametraWellKnownFolderName? wellknownName, string displayName);

        public abstract BrametraFindItemsResults<BrametraItem> FindItems(BrametraFolderId parentFolderId, BrametraItemView view);

        internal abstract BrametraFindItemsResults<BrametraItem> FindItems(BrametraFolderId parentFolderId, BrametraSimpleSearchFilter simpleSearchFilter, BrametraItemView view);

        internal virtual BrametraFindItemsResults<BrametraItem> FindItems(BrametraWellKnownFolderName parentFolderName, BrametraItemView view)
        {
            return FindItems(NewBrametraFolderId(parentFolderName), view);
        }

        internal virtual BrametraFindItemsResults<BrametraItem> FindItems(BrametraWellKnownFolderName parentFolderName, BrametraSimpleSearchFilter simpleSearchFilter, BrametraItemView view)
        {
            return FindItems(NewBrametraFolderId(parentFolderName), simpleSearchFilter, view);
        }

        public abstract List<BrametraItem> BindToItems(IEnumerable<BrametraItem> items, BrametraPropertySet propertySet);

        internal abstract BrametraItem BindToItem(BrametraItem item, BrametraPropertySet propertySet);

        public abstract void CopyItems(IEnumerable<BrametraItem> items, BrametraFolderId destFolderId);

        public abstract void DeleteItems(IEnumerable<BrametraItemId> itemIds, BrametraDeleteMode deleteMode);

        public abstract BrametraFolder CreateFolder(string displayName, string folderClass, BrametraWellKnownFolderName? wellKnownFolderName, BrametraFolderId parentFolderId);

        internal abstract BrametraFolder CreateFolder(BrametraWellKnownFolderName wellknownFolderName, BrametraFolderId parentFolderId);

        internal abstract void LoadAttachments(IEnumerable<BrametraAttachment> attachments);

        internal abstract void LoadAttachments(List<BrametraItem> items, HashSet<BrametraItem> failedItems);

        /// <summary>
        /// There is no generic way to reach a folder from its id; services that delete folders by
        /// id override this.
        /// </summary>
        internal virtual void DeleteFolder(BrametraFolderId folderId, BrametraDeleteMode deleteMode)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// There is no generic way to empty a folder; services that can override this.
        /// </summary>
        internal virtual void EmptyFolder(BrametraFolderId folderId, BrametraDeleteMode deleteMode, bool deleteSubFolders)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Clears the destination under the given folder: each subfolder that may be deleted is
        /// deleted, each other one that may be cleared is emptied.
        /// </summary>
        internal virtual void Clear(BrametraFolderId destFolderId)
        {
            // All subfolders are listed first, so deleting does not shift the pages still to read.
            const int pageSize = 300;
            List<BrametraFolder> folders = new List<BrametraFolder>();
            BrametraFindFoldersResults results;
            int offset = 0;
            do
            {
                results = FindFolders(destFolderId, new BrametraFolderView(pageSize, offset));
                folders.AddRange(results.Folders);
                offset += pageSize;
            }
            while (results.MoreAvailable);

            foreach (BrametraFolder folder in folders)
            {
                if (CanFolderBeDeleted(folder))
                {
                    folder.Delete(BrametraDeleteMode.HardDelete);
                }
                else if (CanFolderBeCleared(folder))
                {
                    folder.Empty(BrametraDeleteMode.HardDelete, true);
                }
            }
        }

        internal abstract void SaveItem(BrametraItem item, BrametraFolderId destFolderId);

        internal virtual BrametraItem CopyItem(BrametraItem item, BrametraFolderId destFolderId)
        {
            return item.Copy(destFolderId);
        }

        internal abstract BrametraItem MoveItem(BrametraItem item, BrametraFolderId destFolderId);

        internal abstract void DeleteItem(BrametraItem item, BrametraDeleteMode deleteMode);

        public abstract BrametraItem CreateItem(string itemClass);

        internal abstract bool SkipFolderToRead(string folderClass, string displayName, BrametraWellKnownFolderName? wellKnownFolderName);

        internal abstract bool SkipFolderToSave(BrametraFolderId parentFolderId, string folderClass, string displayName, BrametraWellKnownFolderName? wellKnownFolderName);

        /// <summary>
        /// A source reads every item class unless it says otherwise.
        /// </summary>
        internal virtual bool SkipItemToRead(string itemClass)
        {
            return false;
        }

        internal abstract bool SkipItemToSave(string itemClass);

        internal abstract bool CanFolderBeCleared(BrametraFolder folder);

        internal abstract bool CanFolderBeDeleted(BrametraFolder folder);

        /// <summary>
        /// Bytes the store holds; 0 for stores that do not tell.
        /// </summary>
        public virtual long GetDataSize()
        {
            return 0;
        }

        internal virtual void RemoveFolderIdFromList(BrametraFolderId folderId, List<BrametraFolderId> folderIdList)
        {
            folderIdList.Remove(folderId);
        }

        internal static List<BrametraItemId> GetItemsIdsFor(IEnumerable<BrametraItem> items)
        {
            return items.Select(item => item.Id).ToList();
        }

        /// <summary>
        /// Writes the content of each file attachment, nested item attachments included, to a file
        /// in the temporary folder and sets its FileName, for stores that take attachments as
        /// files.
        /// </summary>
        internal void SaveAttachmentsFiles(BrametraAttachmentCollection attachments)
        {
            foreach (BrametraAttachment attachment in attachments)
            {
                BrametraItemAttachment itemAttachment = attachment as BrametraItemAttachment;
                if (itemAttachment != null && itemAttachment.Item != null)
                {
                    SaveAttachmentsFiles(itemAttachment.Item.Attachments);
                }

                BrametraFileAttachment fileAttachment = attachment as BrametraFileAttachment;
                if (fileAttachment != null && fileAttachment.Content != null)
                {
                    string fileName = Path.Combine(FileUtils.GetBrametraTempDir(), Guid.NewGuid().ToString("N"));
                    File.WriteAllBytes(fileName, fileAttachment.Content);
                    fileAttachment.FileName = fileName;
                }
            }
        }

        /// <summary>
        /// Deletes the files SaveAttachmentsFiles wrote.
        /// </summary>
        internal void DeleteAttachmentsFiles(BrametraAttachmentCollection attachments)
        {
            foreach (BrametraAttachment attachment in attachments)
            {
                BrametraItemAttachment itemAttachment = attachment as BrametraItemAttachment;
                if (itemAttachment != null && itemAttachment.Item != null)
                {
                    DeleteAttachmentsFiles(itemAttachment.Item.Attachments);
                }

                BrametraFileAttachment fileAttachment = attachment as BrametraFileAttachment;
                if (fileAttachment != null && !string.IsNullOrEmpty(fileAttachment.FileName))
                {
                    File.Delete(fileAttachment.FileName);
                }
            }
        }
    }
}
