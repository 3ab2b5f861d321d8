using System;
using System.Collections.Generic;
using System.IO;
using static System.String;
using Brametra.DataAccess.Common;
using static Brametra.DataAccess.Common.PropertyChangedEventType;
using static Brametra.DataAccess.Common.DiskUtils;



namespace Brametra.DataAccess.LocalFS
{
    /// <summary>
    /// Base for local-disk targets: the configured directory is presented as one mailbox whose
    /// subdirectories are folders and whose files are items; subclasses supply the file extension
    /// per item class, and XmlDataService reads its files back.
    /// </summary>
    abstract class LocalFSDataService : BrametraDataService
    {
        private bool _stop;

        protected IBrametraItemToStringConverter _itemConverter;
        

        public override long TotalBytesReceived { get => throw new NotImplementedException(); protected set => throw new NotImplementedException(); }
        public override bool IsCloudEndpoint => false;

        /// <summary>
        /// Null when the config is not a LocalFSConfig; every path operation below dereferences it.
        /// </summary>
        protected LocalFSConfig _pathConfig => Config as LocalFSConfig;



        internal LocalFSDataService(LocalFSConfig config) : base(config)
        {

        }

        internal override BrametraFolderId NewBrametraFolderId(BrametraWellKnownFolderName folderName)
        {
            throw new NotImplementedException();
        }

        public override bool Connect()
        {
            return true;
        }

        /// <summary>
        /// Order matters: free space is checked before anything is deleted, the target is cleared
        /// only if ClearDestination is set and it exists, then the root directory is recreated so
        /// later folder lookups have a base to combine with.
        /// </summary>
        public override bool Open()
        {
            CheckFreeSpace();

            if (_pathConfig.ClearDestination && Directory.Exists(_pathConfig.Path))
            {
                DiskUtils.DeleteDirectory(_pathConfig.Path, false);
            }
            DirectoryInfo workDir = new DirectoryInfo(_pathConfig.Path);
                
            if (!workDir.Exists)
            {
                workDir.Create();
            }

            return true;
        }

        private void CheckFreeSpace()
        {
            DiskUtils.CheckFreeSpace(_pathConfig.Path, _pathConfig.MinFreeSpace, this.Logger);
        }

        internal override bool IsOpen()
        {
            return true;
        }


        public override void Close()
        {
        }


        public override void Stop()
        {
            _stop = true;
        }

        internal override void SelectMailbox(BrametraMailbox mailbox)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// There is always exactly one mailbox, so index 0 cannot be out of range.
        /// </summary>
        public override BrametraMailbox OpenMailbox()
        {
            return FindMailboxes().Mailboxes[0];
        }

        internal override void Clear(BrametraFolderId destFolderId)
        {
        }

        /// <summary>
        /// The names filter is ignored; the result is always the single mailbox rooted at the
        /// configured path.
        /// </summary>
        public override BrametraFindMailboxesResults FindMailboxes(IEnumerable<UserMailbox> names = null)
        {
            return new BrametraFindMailboxesResults()
            {
                TotalCount = 1,
                NextPageOffset = 1,
                MoreAvailable = false,
                Mailboxes = { new LocalFSMailbox(this, _pathConfig.Path) }
            };
        }

        /// <summary>
        /// A well-known-name equality filter is resolved directly to a fixed subfolder under the
        /// root path, not under parentFolderId; any other filter lists the children of
        /// parentFolderId and must be a display-name equality, or IsFilterPassed throws.
        /// </summary>
        public override BrametraFindFoldersResults FindFolders(BrametraFolderId parentFolderId, BrametraSearchFilter searchFilter, BrametraFolderView view)
        {
            BrametraFindFoldersResults results = new BrametraFindFoldersResults();
            BrametraSearchFilter.IsEqualTo sfie = searchFilter as BrametraSearchFilter.IsEqualTo;

            if (sfie != null && sfie.PropertyDefinition == BrametraFolderSchema.WellKnownFolderName)
            {
                BrametraFindFoldersResults WKNResults = new BrametraFindFoldersResults();
                WKNResults.MoreAvailable = false;
                WKNResults.NextPageOffset = 1;
                WKNResults.TotalCount = 1;

                // MsgFolderRoot maps to an empty name, so the combined path is the root itself; an
                // unmapped name finds no folder, so the caller falls back to the display name.
                string wellknownName = GetFolderNameForWellknownName((BrametraWellKnownFolderName)(sfie.Value));
                string wellknownPath = wellknownName == null ? null : Path.Combine(_pathConfig.Path, wellknownName);

                if (wellknownPath != null && Directory.Exists(wellknownPath))
                {
                    LocalFSFolderId folderIdWKN = new LocalFSFolderId(this, wellknownName);
                    LocalFSFolder folderWKN = new LocalFSFolder(this, folderIdWKN);
                    SetPropertiesFor(folderWKN, view);
                    results.Folders.Add(folderWKN);
                }
            }
            else
            {
                foreach (BrametraFolder folder in FindFolders(parentFolderId, view))
                {
                    if (IsFilterPassed(searchFilter, (LocalFSFolder)folder))
                    {
                        results.Folders.Add(folder);
                    }
                }
            }

            // The count is recomputed from the folders actually added, so a missing well-known
            // directory yields zero and the preset WKNResults values are not used.
            results.TotalCount = results.Folders.Count;
            return results;
        }

        /// <summary>
        /// Returns a folder only when exactly one matched; zero or several matches give null. A
        /// well-known name takes precedence over displayName.
        /// </summary>
        public override BrametraFolder FindFolder(BrametraFolderId parentFolderId, BrametraWellKnownFolderName? wellknownName, string displayName)
        {
            BrametraSearchFilter filter;
            if (wellknownName != null)
            {
                filter = new BrametraSearchFilter.IsEqualTo(BrametraFolderSchema.WellKnownFolderName, wellknownName);
            }
            else
            {
                filter = new BrametraSearchFilter.IsEqualTo(BrametraFolderSchema.DisplayName, displayName);
            }

            BrametraFindFoldersResults folders = FindFolders(parentFolderId, filter, new BrametraFolderView(1));
            if (folders.TotalCount == 1)
            {
                return folders.Folders[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Takes the text after the last backslash, e.g. "Inbox\\Work" gives "Work"; a name with no
        /// backslash is returned whole.
        /// </summary>
        private string ExtractFolderDisplayName(String fullName)
        {
            int idx = fullName.LastIndexOf(Path.DirectorySeparatorChar);
            if (idx == -1) return fullName;
            return fullName.Substring(idx + 1, fullName.Length - idx - 1);
        }

        private bool IsFilterPassed(BrametraSearchFilter searchFilter, LocalFSFolder folder)
        {
            BrametraSearchFilter.IsEqualTo sfie = searchFilter as BrametraSearchFilter.IsEqualTo;

            if (sfie != null && sfie.PropertyDefinition == BrametraFolderSchema.DisplayName) 
            {
                // Case-insensitive comparison, so "INBOX" and "inbox" match the same directory.
                return folder.DisplayName.ToUpper() == ((string)sfie.Value).ToUpper();
            }
            else
            {
                throw new NotImplementedException("LocalFSDataService::IsFilterPassed");
            }
        }

        /// <summary>
        /// Must stay the inverse of LocalFSFolder.GetWellknownNameForFolderName. Returns null for
        /// names with no mapping; HistoricalItems maps here but not back.
        /// </summary>
        private string GetFolderNameForWellknownName(BrametraWellKnownFolderName wellKnownFolderName)
        {
            switch (wellKnownFolderName)
            {
                case BrametraWellKnownFolderName.Calendar: return "Calendar";
                case BrametraWellKnownFolderName.Contacts: return "Contacts";
                case BrametraWellKnownFolderName.DeletedItems: return "DeletedItems";
                case BrametraWellKnownFolderName.Drafts: return "Drafts";
                case BrametraWellKnownFolderName.Inbox: return "Inbox";
                case BrametraWellKnownFolderName.Journal: return "Journal";
                case BrametraWellKnownFolderName.Notes: return "Notes";
                case BrametraWellKnownFolderName.Outbox: return "Outbox";
                case BrametraWellKnownFolderName.SentItems: return "SentItems";
                case BrametraWellKnownFolderName.Tasks: return "Tasks";
                case BrametraWellKnownFolderName.MsgFolderRoot: return "";
                case BrametraWellKnownFolderName.JunkEmail: return "JunkEmail";
                case BrametraWellKnownFolderName.SyncIssues: return "SyncIssues";
                case BrametraWellKnownFolderName.Conflicts: return "Conflicts";
                case BrametraWellKnownFolderName.LocalFailures: return "LocalFailures";
                case BrametraWellKnownFolderName.ServerFailures: return "ServerFailures";
                case BrametraWellKnownFolderName.QuickContacts: return "QuickContacts";
                case BrametraWellKnownFolderName.HistoricalItems: return "HistoricalItems";
            }
            return null;
        }

        /// <summary>
        /// The folder id path is relative to the configured root; if it is already absolute,
        /// Path.Combine returns it unchanged.
        /// </summary>
        protected string GetFullPathFor(BrametraFolderId folderId)
        {
            return Path.Combine(_pathConfig.Path, ((LocalFSFolderId)folderId).Path);
        }

        public override BrametraFindFoldersResults FindFolders(BrametraFolderId parentFolderId, BrametraFolderView view)
        {
            BrametraFindFoldersResults results = new BrametraFindFoldersResults();
            BrametraDirectoryInfo dirInfo = new BrametraDirectoryInfo(GetFullPathFor(parentFolderId));
            BrametraDirectoryInfo[] subDirs = dirInfo.GetDirectories();
            
            foreach (BrametraDirectoryInfo di in subDirs)
            {
                // Child ids keep paths relative to the root by extending the parent's relative
                // path, not the full disk path.
                LocalFSFolderId folderId = new LocalFSFolderId(this, Path.Combine(((LocalFSFolderId)parentFolderId).Path, di.Name));
                LocalFSFolder folder = new LocalFSFolder(this, folderId);
                SetPropertiesFor(folder, view);
                results.Folders.Add(folder);
            }
            return results;
        }

        /// <summary>
        /// Display name comes from the last path segment. Counts touch the disk only when the view
        /// asks for one of them, so folders listed without those properties leave them unset and
        /// their getters would fail.
        /// </summary>
        private void SetPropertiesFor(LocalFSFolder folder, BrametraFolderView view)
        {
            LocalFSFolderId folderId = (LocalFSFolderId)folder.Id;
            folder.SetProperty(BrametraFolderSchema.FolderClass, "IPF.Note");
            folder.SetProperty(BrametraFolderSchema.DisplayName, ExtractFolderDisplayName(folderId.Path));

            //set folder values as TotalCount, UnreadCount, hasSubfolder
            if (view.PropertySet != null)
            {
                if (view.PropertySet.Contains(BrametraFolderSchema.UnreadCount) || view.PropertySet.Contains(BrametraFolderSchema.TotalCount) || view.PropertySet.Contains(BrametraFolderSchema.HasSubfolders))
                {
                    DirectoryInfo folderInfo = new DirectoryInfo(GetFullPathFor(folder.Id));
                    folder.SetProperty(BrametraFolderSchema.TotalCount, folderInfo.GetFiles().Length);
                    folder.SetProperty(BrametraFolderSchema.HasSubfolders, folderInfo.GetDirectories().Length > 0);
                    // Unread state is not stored on disk, so it is always reported as zero.
                    folder.SetProperty(BrametraFolderSchema.UnreadCount, 0); // не читали с диска, не знаем, сколько прочитано!!!
                }
            }
        }

        internal override BrametraFindFoldersResults FindFolders(BrametraWellKnownFolderName parentFolderName, BrametraFolderView view)
        {
            throw new NotImplementedException();
        }

        internal override BrametraFindItemsResults<BrametraItem> FindItems(BrametraFolderId parentFolderId, BrametraSimpleSearchFilter simpleSearchFilter, BrametraItemView view)
        {
            throw new NotImplementedException();
        }

        public override BrametraFindItemsResults<BrametraItem> FindItems(BrametraFolderId parentFolderId, BrametraItemView view)
        {
            BrametraFindItemsResults<BrametraItem> itemsResults = new BrametraFindItemsResults<BrametraItem>();
            BrametraDirectoryInfo dirInfo = new BrametraDirectoryInfo(GetFullPathFor(parentFolderId));
            BrametraFileInfo[] files = dirInfo.GetFiles();
            foreach (BrametraFileInfo file in files)
            {
                // Files already in the folder are not read back as items here (XmlDataService
                // reads its own); SaveItem gives a new file a _DUP name when its name is taken.
            }
            return itemsResults;
        }

        internal override BrametraFindItemsResults<BrametraItem> FindItems(BrametraWellKnownFolderName parentFolderName, BrametraSimpleSearchFilter simpleSearchFilter, BrametraItemView view)
        {
            throw new NotImplementedException();
        }

        internal override BrametraFindItemsResults<BrametraItem> FindItems(BrametraWellKnownFolderName parentFolderName, BrametraItemView view)
        {
            throw new NotImplementedException();
        }

        public override List<BrametraItem> BindToItems(IEnumerable<BrametraItem> items, BrametraPropertySet propertySet)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Connection errors always propagate and stop the batch; other failures are reported and
        /// skipped only when SkipOverSavingErrors is set, otherwise the loop ends at the first
        /// failing item.
        /// </summary>
        public override void CopyItems(IEnumerable<BrametraItem> items, BrametraFolderId destFolderId)
        {
            foreach (BrametraItem item in items)
            {
                try
                {
                    item.Copy(destFolderId);

                    if (OnItemSaved != null)
                    {
                        OnItemSaved(item.Size);
                    }
                }
                catch (BrametraConnectionException)
                {
                    throw;
                }
                catch (Exception exc)
                {
                    if (Config.SkipOverSavingErrors)
                    {
                        OnSavingItemFailed(exc, item, "Cannot save an item");
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }
        

        public override void DeleteItems(IEnumerable<BrametraItemId> itemIds, BrametraDeleteMode deleteMode)
        {
            throw new NotImplementedException();
        }

        public override BrametraFolder CreateFolder(String displayName, String folderClass, BrametraWellKnownFolderName? wellKnownFolderName, BrametraFolderId parentFolderId)
        {
            try
            {
                String validDisplayName = FileUtils.ReplaceInvalidFileNameChars(displayName);
                // The folder id holds a root-relative path, like the ids built by FindFolders.
                LocalFSFolderId folderId = new LocalFSFolderId(this, Path.Combine(((LocalFSFolderId)parentFolderId).Path, validDisplayName));
                BrametraDirectory.CreateDirectory(GetFullPathFor(folderId));
                return new LocalFSFolder(this, folderId);
            }
            catch
            {
                throw;
            }
           
        }

        internal override BrametraFolder CreateFolder(BrametraWellKnownFolderName wellknownFolderName, BrametraFolderId parentFolderId)
        {
            return CreateFolder(GetFolderNameForWellknownName(wellknownFolderName), null, wellknownFolderName, parentFolderId);
        }

        internal override void LoadAttachments(IEnumerable<BrametraAttachment> attachments)
        {
            throw new NotImplementedException();
        }

        internal override void LoadAttachments(List<BrametraItem> items, HashSet<BrametraItem> failedItems)
        {
            throw new NotImplementedException();
        }

        internal override void DeleteFolder(BrametraFolderId folderId, BrametraDeleteMode deleteMode)
        {
            throw new NotImplementedException();
        }

        internal override void EmptyFolder(BrametraFolderId folderId, BrametraDeleteMode deleteMode, bool deleteSubFolders)
        {
            throw new NotImplementedException();
        }

        internal override BrametraItem BindToItem(BrametraItem item, BrametraPropertySet propertySet)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// An item that converts to null or empty text is logged and skipped without writing a
        /// file.
        /// </summary>
        internal override void SaveItem(BrametraItem item, BrametraFolderId destFolderId)
        {
            String str = _itemConverter.Convert(item);
            if (String.IsNullOrEmpty(str))
            {
                Logger.LogInfo("Cannot convert item to string.");
                return;
            }

            // The name is a hash of the item's unique id, so saving the same item twice collides
            // and the second copy gets a numbered suffix.
            String fileName = DetermineFileName(item);
            String fileExt = DetermineFileExtension(item.ItemClass);
            String fullPathname = Path.Combine(GetFullPathFor(destFolderId), fileName);
            String actualFilename = fullPathname + fileExt;

            int dupFileNameCounter = 1;
            bool done = false;
            // Probes suffixes until a free name is found, e.g. "abc.eml" taken gives
            // "abc_DUP0001.eml", then "abc_DUP0002.eml"; the counter is four digits wide but grows
            // past 9999 unpadded.
            while (!done)
            {
                if (Win32File.Exists(actualFilename))
                {
                    Logger.LogDebug($"File {actualFilename} already exists.");
                    actualFilename = fullPathname + "_DUP" + dupFileNameCounter.ToString("D4") + fileExt;
                    dupFileNameCounter += 1;
                }
                else
                {
                    Logger.LogDebug($"Saving item {item.UniqueId.ToString()} in {actualFilename}.");
                    Win32File.WriteAllText(actualFilename, str);
                    Logger.LogDebug($"Item {item.UniqueId.ToString()} saved successfully.");
                    done = true;
                }
            }
        }

        protected abstract string DetermineFileExtension(string itemClass);
        

        /// <summary>
        /// Invalid file name characters in the hash text are replaced so the result is a usable
        /// file name.
        /// </summary>
        private string DetermineFileName(BrametraItem item)
        {
            return FileUtils.ReplaceInvalidFileNameChars(CryptographyUtils.GetHashSha256(item.UniqueId.ToString()));
        }

        internal override BrametraItem CopyItem(BrametraItem item, BrametraFolderId destFolderId)
        {
            throw new NotImplementedException();
        }

        internal override BrametraItem MoveItem(BrametraItem item, BrametraFolderId destFolderId)
        {
            throw new NotImplementedException();
        }

        internal override void DeleteItem(BrametraItem item, BrametraDeleteMode deleteMode)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The new item has no id; it is written only via Save, which routes back to SaveItem.
        /// </summary>
        public override BrametraItem CreateItem(string itemClass)
        {
            return new LocalFSItem(this)
            {
                ItemClass = itemClass
            };
        }

        internal override bool CanFolderBeCleared(BrametraFolder folder)
        {
            throw new NotImplementedException();
        }

        internal override bool CanFolderBeDeleted(BrametraFolder folder)
        {
            throw new NotImplementedException();
        }

        internal override bool SkipFolderToRead(string folderClass, string displayName, BrametraWellKnownFolderName? wellKnownFolderName)
        {
            return false;
        }

        internal override bool SkipFolderToSave(BrametraFolderId parentFolderId, string folderClass, string displayName, BrametraWellKnownFolderName? wellKnownFolderName)
        {
            return false;
        }
        internal override bool SkipItemToSave(string itemClass)
        {
            return false;
        }
    }
}
