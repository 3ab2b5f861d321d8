/*
 * Adapts one Exchange Web Services mailbox to the Brametra data-service interface, both as a
 * source to read from and as a restore target to write into. Connect and then Open have to run
 * before anything else: Open fills the maps between well-known names and unique ids and, when the
 * sync API is on, builds the in-memory parent-to-children folder tree that later folder listings
 * read from. Bulk item and attachment reads go onto a request queue that worker threads share, and
 * the calling thread polls the response queue and counts replies until every id has been answered.
 * Searches combine a server-side search filter with checks done on the client afterwards. Saves
 * and copies send items through default folders whenever the target folder rejects their item
 * class.
 */
using Brametra.DataAccess.Common;
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Management.Automation;
using System.Text;

namespace Brametra.DataAccess.EWS
{
    internal partial class EwsDataService : BrametraDataService
    {
        #region private fields

        /// <summary>
        /// Worker threads that serve the download queues. They are created lazily by the first bulk
        /// bind and stopped by Close; adding and clearing happen under fetchingThreadsLock_.
        /// </summary>
        private List<EwsWorkerThread> fetchingThreads_ = new List<EwsWorkerThread>();
        private object fetchingThreadsLock_ = new object();
        /// <summary>
        /// Reverse lookup from a folder's server unique id to its well-known name. It is filled
        /// together with the next two maps through SaveUniqueIdAndWellknownName or CreateFolder, so
        /// all three hold the same set of names.
        /// </summary>
        private Dictionary<string, BrametraWellKnownFolderName> uniqueIdToWellknownName = new Dictionary<string, BrametraWellKnownFolderName>();
        /// <summary>
        /// Resolves a well-known name to the unique id saved by Open. GetFolderUniqueId indexes
        /// this map directly, so a name that was never saved raises KeyNotFoundException there.
        /// </summary>
        private Dictionary<BrametraWellKnownFolderName, string> wellknownNameToUniqueId = new Dictionary<BrametraWellKnownFolderName, string>();
        /// <summary>
        /// Display names of the well-known folders, used to recognise special folders by name when
        /// a restore compares folders that carry no well-known name.
        /// </summary>
        private Dictionary<BrametraWellKnownFolderName, string> wellknownNameToDisplayName = new Dictionary<BrametraWellKnownFolderName, string>();
        /// <summary>
        /// Shared with every EwsWorkerThread, which takes download requests from this queue; each
        /// bulk read clears it before adding new batches.
        /// </summary>
        private SynchronizedQueue<EwsDownloadRequest> downloadRequestQueue_;
        /// <summary>
        /// Worker threads put their replies here. Get returns null when the queue is empty, and the
        /// polling loops treat null as the signal to check thread health and sleep.
        /// </summary>
        private SynchronizedQueue<EwsDownloadResponse> downloadResponseQueue_;
        /// <summary>
        /// Progress text from the workers, drained by SendThreadStates and passed on to
        /// OnSendProgressMessage.
        /// </summary>
        private SynchronizedQueue<string> threadStateQueue_;
        private EwsConfig ewsConfig_;
        private EwsClient ewsClient_;
        internal EwsMailbox selectedMailbox_;
        /// <summary>
        /// Set by Stop and checked only by CheckStopFlag, which turns it into a
        /// BrametraStopException.
        /// </summary>
        private bool stop_;
        private Brametra.BusinessLogic.CopyingProgressInformation pi_;
        /// <summary>
        /// Counts consecutive failed saves in SaveItem. Any successful save or batch create sets it
        /// back to zero.
        /// </summary>
        private int uploadFailuresCounter_;
        private NetworkingPerformanceCounter mNetworkingPerformanceCounter = new NetworkingPerformanceCounter();
        /// <summary>
        /// Once uploadFailuresCounter_ goes above this value, SaveItem throws instead of reporting
        /// the item, so the 51st failure in a row aborts.
        /// </summary>
        private int maxUploadFailuresCounter_ = 50;
        /// <summary>
        /// Maps a parent folder's unique id to its child folders, as seen by SyncFolderHierarchy.
        /// FindFolders serves listings from this map when the sync API is on.
        /// </summary>
        private Dictionary<string, List<EwsFolder>> _folderTree = new Dictionary<string, List<EwsFolder>>();

        /// <summary>
        /// Chooses whether Open walks the folder hierarchy once with SyncFolderHierarchy, or binds
        /// a fixed list of well-known folders and leaves listings to live FindFolders calls.
        /// </summary>
        private bool _useSyncAPI = true;

        public bool UseSyncAPI
        {
            get { return _useSyncAPI; }

            set { _useSyncAPI = value; }
        }

        #endregion

        #region public properties
        internal ExchangeService ExchangeService
        {
            get { return ewsClient_.ExchangeService; }
        }

        internal EwsMailbox SelectedMailbox
        {
            get { return selectedMailbox_; }
        }
        #endregion

        #region constructors

        /// <summary>
        /// Only stores the configuration and creates the three queues; no server call happens until
        /// Connect.
        /// </summary>
        internal EwsDataService(EwsConfig config, Brametra.BusinessLogic.CopyingProgressInformation pi = null) : base(config)
        {
            ewsConfig_ = config;
            downloadRequestQueue_ = new SynchronizedQueue<EwsDownloadRequest>();
            downloadResponseQueue_ = new SynchronizedQueue<EwsDownloadResponse>();
            threadStateQueue_ = new SynchronizedQueue<string>();
            pi_ = pi;

        }
        #endregion

        #region overridden methods

        /// <summary>
        /// The folder id is tied to whichever mailbox is currently selected, so it points at a
        /// different mailbox after SelectMailbox changes selectedMailbox_.
        /// </summary>
        internal override BrametraFolderId NewBrametraFolderId(BrametraWellKnownFolderName folderName)
        {
            return new EwsFolderId(this, folderName, selectedMailbox_);
        }

        /// <summary>
        /// Reads the running byte count from the networking performance counter; the setter throws
        /// because the value is never assigned from outside.
        /// </summary>
        public override long TotalBytesReceived
        {
            get
            {
                return mNetworkingPerformanceCounter.GetBytesReceived();
            }
            protected set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Turns any exception into a thrown BrametraException. The client gets the first chance to
        /// throw its own mapped exception, an existing BrametraException is rethrown unchanged, and
        /// anything else is wrapped with an empty message.
        /// </summary>
        internal void ThrowBrametraException(Exception ex)
        {
            if (ewsClient_ != null)
            {
                ewsClient_.ThrowBrametraException(ex);
            }
            if (ex is BrametraException)
            {
                throw ex;
            }
            throw new BrametraException("", ex);
        }

        public override bool IsCloudEndpoint
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Creates and connects the client only once; later calls return true without reconnecting
        /// or validating again. SelectMailbox and Close set ewsClient_ to null, and that makes the
        /// next call build a new client.
        /// </summary>
        public override bool Connect()
        {
            if (ewsClient_ == null)
            {
                ewsClient_ = new EwsClient(ewsConfig_, Logger);

                ewsClient_.Connect();

                // Source endpoints validate the login as the account being read, while restore
                // targets use the restore variant, which first tries the admin-permission route.
                if (ewsConfig_.EndpointKind == BrametraMigrationEndpointKind.Source)
                {
                    _ValidateLogin();
                }
                else
                {
                    _ValidateLoginForRestore();
                }
            }
            return true;
        }

        /// <summary>
        /// Checks that the configured login can do what the migration needs. At run time it skips
        /// the check. In multi-user mode it rejects a login that has its own mailbox; in
        /// single-mailbox mode it requires the mailbox to exist.
        /// </summary>
        private void _ValidateLogin()
        {
            if (ewsConfig_.IsRunTime)
            {
                // Service account does not have a valid SMTP
                return;
            }

            if (ewsConfig_.MultiUser) // this is when you migrate all the mailboxes at once
            {
                try
                {
                    // With no username there is nothing to check and the method returns quietly.
                    if (!string.IsNullOrEmpty(ewsConfig_.Username))
                    {
                        _CheckIfLoginHasExchangePermissions();

                        // Reaching the root folder proves the login owns a mailbox, which
                        // multi-user mode rejects; the exception is raised on purpose and handled
                        // by the catch just below.
                        ewsClient_.FindFolders(WellKnownFolderName.Root, new FolderView(1));
                        throw new BrametraAuthenticationException("Mailbox exists.", BrametraError.ErrorExistentMailbox);
                    }
                }
                catch (BrametraAuthenticationException e)
                {
                    // The deliberate "exists" case is logged as information and any other
                    // authentication failure as an error, but both are rethrown to the caller.
                    if (e.ErrorCode != null && e.ErrorCode == BrametraError.ErrorExistentMailbox)
                    {
                        Logger.LogInfo("Mailbox exists.");

                    }
                    else
                    {
                        Logger.LogError(e);
                    }
                    throw;
                }
                catch (Exception e)
                {
                    // A non-existent-mailbox reply from the server is the accepted outcome in
                    // multi-user mode: the login is a service account without a mailbox, so
                    // validation passes.
                    if (e.InnerException is ServiceResponseException && ((ServiceResponseException)e.InnerException).ErrorCode == ServiceError.ErrorNonExistentMailbox)
                    {
                        return;
                    }
                    ThrowBrametraException(e);
                }
            }
            else // this is when you choose a specific mailbox to migrate; i.e. right-click a mailbox and then "new migration"
            {
                try
                {
                    // GetSearchableMailbox API doesn't allow ApplicationImpersonation, therefore
                    // we have to fetch a folder in the mailbox instead in order to test if the mailbox exists
                    ewsClient_.FindFolders(WellKnownFolderName.Root, new FolderView(1));
                }
                catch (Exception e)
                {
                    // Here the missing mailbox is the failure, reported with its own error code.
                    // Every other error goes through ThrowBrametraException.
                    if (e.InnerException is ServiceResponseException && ((ServiceResponseException)e.InnerException).ErrorCode == ServiceError.ErrorNonExistentMailbox)
                    {
                        throw new BrametraAuthenticationException("Mailbox does not exist.", BrametraError.ErrorNonExistentMailbox);
                    }
                    ThrowBrametraException(e);
                }
            }
        }

        /// <summary>
        /// Restore-side validation. If the login passes the Exchange admin check, nothing else is
        /// tested. Otherwise a root-folder probe decides: any result ends in an exception, either
        /// "exists", "does not exist" or a wrapped error.
        /// </summary>
        private void _ValidateLoginForRestore()
        {
            if (ewsConfig_.IsRunTime)
            {
                // Service account does not have a valid SMTP
                return;
            }
            try
            {
                if (!string.IsNullOrEmpty(ewsConfig_.Username))
                {
                    // A failed permission check is ignored here so that the mailbox probe below
                    // can decide the outcome instead.
                    try
                    {
                        _CheckIfLoginHasExchangePermissions();
                        return;
                    }
                    catch (Exception)
                    {
                    }

                    // As in _ValidateLogin, success means the mailbox exists, and that raises an
                    // authentication exception; the inner catch receives it and passes it to
                    // ThrowBrametraException.
                    try
                    {
                        ewsClient_.FindFolders(WellKnownFolderName.Root, new FolderView(1));
                        throw new BrametraAuthenticationException("Mailbox exists.", BrametraError.ErrorExistentMailbox);
                    }
                    catch (Exception e)
                    {
                        if (e.InnerException is ServiceResponseException && ((ServiceResponseException)e.InnerException).ErrorCode == ServiceError.ErrorNonExistentMailbox)
                        {
                            throw new BrametraAuthenticationException("Mailbox does not exist.", BrametraError.ErrorNonExistentMailbox);
                        }
                        ThrowBrametraException(e);
                    }
                }
            }
            catch (Exception e)
            {
                ThrowBrametraException(e);
            }

        }

        /// <summary>
        /// Opens an Exchange PowerShell session with the configured credentials and runs the
        /// permission check. A missing cmdlet means no admin rights. A parameter-binding error
        /// means the cmdlet exists, and that counts as having permission.
        /// </summary>
        private void _CheckIfLoginHasExchangePermissions()
        {
            try
            {
                using (var powerShellCmdletsExecutor = new Brametra.BusinessLogic.ExchangePowerShellCmdletsExecutor(Logger))
                {
                    powerShellCmdletsExecutor.OpenSession(ewsConfig_);
                    try
                    {
                        powerShellCmdletsExecutor.CheckIfLoginHasExchangePermissions();
                    }
                    finally
                    {
                        try
                        {
                            // Errors while closing the session are swallowed so that they cannot
                            // hide the result or the exception of the permission check.
                            powerShellCmdletsExecutor.CloseSession();
                        }
                        catch
                        {
                            //ignore
                        }

                    }
                }
            }
            catch (CommandNotFoundException)
            {
                // Exchange PowerShell does not exist
                throw new BrametraAuthenticationException("The login does not have Exchange Admin privileges.", BrametraError.ErrorLoginDoesNotHaveExchangeAdminPrivileges);
            }
            catch (ParameterBindingException)
            {
                // Exchange PowerShell exists.
            }
        }

        /// <summary>
        /// Prepares the mailbox for folder work: it selects the target mailbox if one is
        /// configured, connects, resets the three name/id maps and fills them, then probes for an
        /// in-place archive. It always returns true; failures surface as exceptions.
        /// </summary>
        public override bool Open()
        {
            // The mailbox is selected before Connect so that folder ids built during Open point at
            // the target mailbox and not at the login's own mailbox.
            if (!string.IsNullOrEmpty(ewsConfig_.TargetMailbox))
            {
                SelectMailbox(new EwsMailbox(this, ewsConfig_.TargetMailbox, ewsConfig_.TargetMailbox, null, "", ""));
            }
            Connect();
            // The maps are filled with Dictionary.Add, which throws on a repeated key, so they
            // must be empty before a second Open fills them again.
            uniqueIdToWellknownName.Clear();
            wellknownNameToUniqueId.Clear();
            wellknownNameToDisplayName.Clear();

            if (_useSyncAPI)
            {
                // The tree is rebuilt from scratch; children from an earlier Open would otherwise
                // stay next to the new ones.
                _folderTree.Clear();

                // Main Mailbox
                SaveUniqueIdFor(BrametraWellKnownFolderName.MsgFolderRoot);
                // The root's unique id has to be saved before the sync, because
                // SyncFolderHierarchy compares parent ids against it to spot the historical-items
                // folder.
                SyncFolderHierarchy(Translater.TranslateFolderId(NewBrametraFolderId(BrametraWellKnownFolderName.MsgFolderRoot)));
                // Main Recoverable Items
                SaveUniqueIdFor(BrametraWellKnownFolderName.RecoverableItemsRoot);
                // Recoverable Items is saved before its own sync so that the sync can recognise
                // its direct children and keep only the three allowed subfolders.
                SyncFolderHierarchy(Translater.TranslateFolderId(NewBrametraFolderId(BrametraWellKnownFolderName.RecoverableItemsRoot)));
            }

            else
            {
                // Without the sync API, each well-known folder is bound one by one. Names that
                // fail to bind are logged and left out of the maps, except MsgFolderRoot, which is
                // not in this list.
                SaveUniqueIdFor(BrametraWellKnownFolderName.Calendar);
                SaveUniqueIdFor(BrametraWellKnownFolderName.Contacts);
                SaveUniqueIdFor(BrametraWellKnownFolderName.DeletedItems);
                SaveUniqueIdFor(BrametraWellKnownFolderName.Drafts);
                SaveUniqueIdFor(BrametraWellKnownFolderName.Inbox);
                SaveUniqueIdFor(BrametraWellKnownFolderName.Journal);
                SaveUniqueIdFor(BrametraWellKnownFolderName.Notes);
                SaveUniqueIdFor(BrametraWellKnownFolderName.Outbox);
                SaveUniqueIdFor(BrametraWellKnownFolderName.SentItems);
                SaveUniqueIdFor(BrametraWellKnownFolderName.Tasks);
                SaveUniqueIdFor(BrametraWellKnownFolderName.JunkEmail);
                SaveUniqueIdFor(BrametraWellKnownFolderName.QuickContacts);
                SaveUniqueIdFor(BrametraWellKnownFolderName.RecoverableItemsRoot);
                SaveUniqueIdFor(BrametraWellKnownFolderName.RecoverableItemsDeletions);
                SaveUniqueIdFor(BrametraWellKnownFolderName.RecoverableItemsVersions);
                SaveUniqueIdFor(BrametraWellKnownFolderName.RecoverableItemsPurges);
                // The historical-items folder has no well-known name, so it is found by display
                // name under the message root.
                SaveUniqueIdForHistoricalItemsFolder();
            }

            Logger.LogInfo("Checking if this mailbox has In Place Archives");
            // logError is false because many mailboxes have no archive. A failed bind here returns
            // false and only selects the "no archive" branch.
            if (SaveUniqueIdFor(BrametraWellKnownFolderName.ArchiveMsgFolderRoot, false))
            {
                if (_useSyncAPI)
                {
                    SyncFolderHierarchy(Translater.TranslateFolderId(NewBrametraFolderId(BrametraWellKnownFolderName.ArchiveMsgFolderRoot)));
                    // The archive recoverable-items root is saved before its sync, for the same
                    // reason as the main Recoverable Items root: the sync filters its children
                    // against that id.
                    SaveUniqueIdFor(BrametraWellKnownFolderName.ArchiveRecoverableItemsRoot, false);
                    SyncFolderHierarchy(Translater.TranslateFolderId(NewBrametraFolderId(BrametraWellKnownFolderName.ArchiveRecoverableItemsRoot)));
                }

                else
                {
                    SaveUniqueIdFor(BrametraWellKnownFolderName.ArchiveRecoverableItemsRoot, false);
                    SaveUniqueIdFor(BrametraWellKnownFolderName.ArchiveRecoverableItemsDeletions, false);
                    SaveUniqueIdFor(BrametraWellKnownFolderName.ArchiveRecoverableItemsVersions, false);
                    SaveUniqueIdFor(BrametraWellKnownFolderName.ArchiveRecoverableItemsPurges, false);
                }

                Logger.LogInfo("This mailbox has In Place Archives");
            }
            else
            {
                Logger.LogInfo("This mailbox does not have In Place Archives");
            }

            return true;
        }

        /// <param name="folderId">Valid FolderIDs:  mail folder root id, recoverable items id</param>
        private void SyncFolderHierarchy(FolderId folderId)
        {
            // Ids that have not been saved yet come back null. A null id never equals a real
            // parent id, so the matching filter below is simply not applied.
            var mailRootId =  GetUniqueIdForWellknownName(BrametraWellKnownFolderName.MsgFolderRoot);
            var recoverableRootId = GetUniqueIdForWellknownName(BrametraWellKnownFolderName.RecoverableItemsRoot);
            var mailArchiveRootId = GetUniqueIdForWellknownName(BrametraWellKnownFolderName.ArchiveRecoverableItemsRoot);

            // Requests only the properties that EwsFolder and the skip logic read, instead of the
            // full first-class set, to keep each sync reply small.
            var propertySet = BasePropertySet.IdOnly;
            var properties = new PropertySet(propertySet);
            properties.Add(FolderSchema.DisplayName);
            properties.Add(FolderSchema.FolderClass);
            properties.Add(FolderSchema.ParentFolderId);
            properties.Add(FolderSchema.WellKnownFolderName);
            properties.Add(FolderSchema.ChildFolderCount);
            properties.Add(FolderSchema.TotalCount);

            // Each change from the hierarchy sync describes one folder below folderId. Folders are
            // added under their parent's unique id, so the whole subtree ends up in _folderTree no
            // matter what order the changes arrive in.
            foreach (var change in ewsClient_.SyncFolderHierarchy(folderId, properties, null))
            {
                #region HistoricalItems
                // The historical-items folder is saved by display name when it sits directly under
                // the message root, even if SkipFolderToRead would drop it from the tree.
                if (change.Folder.ParentFolderId.UniqueId == mailRootId && change.Folder.DisplayName == EwsDataService.HistoricalItemsFolderName)
                {
                    SaveUniqueIdAndWellknownName(BrametraWellKnownFolderName.HistoricalItems, change.Folder);
                }
                #endregion

                // Folders with an ignored class or display name are left out of the tree entirely,
                // and so is everything recorded against them as their children.
                if (!SkipFolderToRead(change.Folder.FolderClass, change.Folder.DisplayName, Translater.TranslateWellKnownFolderName(change.Folder.WellKnownFolderName)))
                {
                    #region Recoverable Items Skip Logic
                    // Directly under Recoverable Items only Deletions, Versions and Purges are
                    // kept; other system subfolders, and folders without a well-known name, are
                    // skipped.
                    if (recoverableRootId != null && change.Folder.ParentFolderId.UniqueId == recoverableRootId)
                    {
                        var allowedWkn = new HashSet<WellKnownFolderName>
                            {
                                WellKnownFolderName.RecoverableItemsDeletions,
                                WellKnownFolderName.RecoverableItemsVersions,
                                WellKnownFolderName.RecoverableItemsPurges
                            };

                        // A null well-known name cannot be in the allowed set, so the folder is
                        // skipped before .Value is read.
                        if (change.Folder.WellKnownFolderName == null) { continue; }
                        if (!allowedWkn.Contains(change.Folder.WellKnownFolderName.Value)) { continue; }
                    }
                    #endregion

                    #region Archive Recoverable Items Skip Logic
                    // The same filter for the archive's recoverable-items root, with the archive
                    // versions of the three allowed names.
                    if (mailArchiveRootId != null && change.Folder.ParentFolderId.UniqueId == mailArchiveRootId)
                    {
                        var allowedWkn = new HashSet<WellKnownFolderName>
                            {
                                WellKnownFolderName.ArchiveRecoverableItemsDeletions,
                                WellKnownFolderName.ArchiveRecoverableItemsVersions,
                                WellKnownFolderName.ArchiveRecoverableItemsPurges
                            };

                        if (change.Folder.WellKnownFolderName == null) { continue; }
                        if (!allowedWkn.Contains(change.Folder.WellKnownFolderName.Value)) { continue; }
                    }
                    #endregion

                    // The bucket for a parent is created the first time one of its children is
                    // seen.
                    var parentUniqueId = change.Folder.ParentFolderId.UniqueId;
                    if (!_folderTree.ContainsKey(parentUniqueId))
                    {
                        _folderTree[parentUniqueId] = new List<EwsFolder>();
                    }

                    // The tree holds EwsFolder wrappers bound to this service, so FindFolders can
                    // return them as they are, without another server round trip.
                    _folderTree[parentUniqueId].Add(new EwsFolder(this, change.Folder));

                    // Every kept folder that reports a well-known name is also entered in the
                    // maps. If that name was already saved by SaveUniqueIdFor, Dictionary.Add
                    // throws.
                    if (change.Folder.WellKnownFolderName != null)
                    {
                        SaveUniqueIdAndWellknownName(Translater.TranslateWellKnownFolderName(change.Folder.WellKnownFolderName).Value, change.Folder);
                    }

                }

            }


        }


        /// <summary>
        /// Starts WorkerThreadNumber threads that share the three queues. A thread is added to
        /// fetchingThreads_ only after Start has returned, and the add happens under the lock that
        /// Close also takes.
        /// </summary>
        private void RunDownloadThreads()
        {
            for (var i = 0; i < ewsConfig_.WorkerThreadNumber; ++i)
            {
                var thread = new EwsWorkerThread(
                    i,
                    Logger,
                    ewsConfig_,
                    downloadRequestQueue_,
                    downloadResponseQueue_,
                    threadStateQueue_,
                    null
                    );
                thread.Start();
                lock (fetchingThreadsLock_)
                {
                    fetchingThreads_.Add(thread);
                }
            }
        }

        /// <summary>
        /// Binds a well-known folder and records its id and display name. Failure returns false,
        /// except for MsgFolderRoot: without it the mailbox cannot be read, so the failure becomes
        /// a BrametraServerBusyException.
        /// </summary>
        private bool SaveUniqueIdFor(BrametraWellKnownFolderName wellknownName, bool logError = true)
        {
            try
            {
                var folder = ewsClient_.BindFolder(Translater.TranslateFolderId(NewBrametraFolderId(wellknownName)), logError);
                SaveUniqueIdAndWellknownName(wellknownName, folder);
                return true;
            }
            catch (Exception e)
            {
                // The client looks at the exception first, so that bad credentials can be reported
                // through it before this method falls back to logging and returning false.
                ewsClient_.CheckIsInvalidUsernameOrPasswordException(e);
                Logger.LogInfo(string.Format("Cannot bind the folder '{0}': {1}", wellknownName, e.Message));
                if (wellknownName == BrametraWellKnownFolderName.MsgFolderRoot)
                {
                    throw new BrametraServerBusyException(e);
                }
                return false;
            }
        }

        /// <summary>
        /// Writes one entry into each of the three maps. Dictionary.Add throws if the id or the
        /// name is already present, so the same folder must not be saved twice between clears.
        /// </summary>
        private void SaveUniqueIdAndWellknownName(BrametraWellKnownFolderName wellknownName, Folder folder)
        {
            uniqueIdToWellknownName.Add(folder.Id.UniqueId, wellknownName);
            wellknownNameToUniqueId.Add(wellknownName, folder.Id.UniqueId);
            wellknownNameToDisplayName.Add(wellknownName, folder.DisplayName);
        }

        /// <summary>
        /// Looks for the historical-items folder by exact display name, reading at most one result.
        /// A missing folder still returns true; only a failed search returns false.
        /// </summary>
        private bool SaveUniqueIdForHistoricalItemsFolder()
        {
            try
            {
                var filter = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, EwsDataService.HistoricalItemsFolderName);
                var results = ewsClient_.FindFolders(Translater.TranslateFolderId(NewBrametraFolderId(BrametraWellKnownFolderName.MsgFolderRoot)), filter, new FolderView(1));
                if (results.Folders.Count > 0)
                {
                    var folder = results.Folders[0];
                    SaveUniqueIdAndWellknownName(BrametraWellKnownFolderName.HistoricalItems, folder);
                    return true;
                }
                return true;
            }
            catch (Exception ex)
            {
                ewsClient_.CheckIsInvalidUsernameOrPasswordException(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns null when the unique id is not one of the saved well-known folders.
        /// </summary>
        internal BrametraWellKnownFolderName? GetWellknownNameForUniqueId(string uniqueId)
        {
            BrametraWellKnownFolderName name;
            if (uniqueIdToWellknownName.TryGetValue(uniqueId, out name))
            {
                return name;
            }
            return null;
        }

        /// <summary>
        /// Returns null when the name was never saved, for example when there is no archive or a
        /// bind failed during Open.
        /// </summary>
        internal string GetUniqueIdForWellknownName(BrametraWellKnownFolderName name)
        {
            string uniqueId;
            if (wellknownNameToUniqueId.TryGetValue(name, out uniqueId))
            {
                return uniqueId;
            }
            return null;
        }

        /// <summary>
        /// Returns null for unsaved names; callers test for empty before comparing display names.
        /// </summary>
        internal string GetDisplayNameForWellknownName(BrametraWellKnownFolderName name)
        {
            string displayName;
            if (wellknownNameToDisplayName.TryGetValue(name, out displayName))
            {
                return displayName;
            }
            return null;
        }

        /// <summary>
        /// Open only means a client exists; Close and SelectMailbox with credentials both make this
        /// false.
        /// </summary>
        internal override bool IsOpen()
        {
            return ewsClient_ != null;
        }

        /// <summary>
        /// Drops the client and stops every worker thread under the thread-list lock, then clears
        /// the list so that the next bulk read starts fresh threads.
        /// </summary>
        public override void Close()
        {
            ewsClient_ = null;
            lock (fetchingThreadsLock_)
            {
                foreach (var thread in fetchingThreads_)
                {
                    thread.Stop();
                }
                fetchingThreads_.Clear();
            }
        }

        /// <summary>
        /// Only raises the flag; work already running ends when CheckStopFlag is next reached.
        /// </summary>
        public override void Stop()
        {
            stop_ = true;
        }

        /// <summary>
        /// A mailbox that carries its own password is treated as a new login: the credentials are
        /// copied into the config and the client is dropped, so the next Connect signs in as that
        /// mailbox. Otherwise the mailbox is used through the current login.
        /// </summary>
        internal override void SelectMailbox(BrametraMailbox mailbox)
        {
            // The cast throws for a mailbox of another kind; a null mailbox passes and clears the
            // selection.
            var ewsMailbox = (EwsMailbox)mailbox;
            if (ewsMailbox != null && !string.IsNullOrWhiteSpace(ewsMailbox.Password))
            {
                ewsConfig_.Username = ewsMailbox.SmtpAddress;
                ewsConfig_.Password = ewsMailbox.Password;
                ewsClient_ = null;
                selectedMailbox_ = null;
            }
            else
            {
                selectedMailbox_ = ewsMailbox;
            }
        }

        public override BrametraMailbox OpenMailbox()
        {
            if (selectedMailbox_ != null)
            {
                return selectedMailbox_;
            }
            // With nothing selected, the login's own mailbox is used, identified by the username.
            return new EwsMailbox(this, ewsConfig_.Username, null, null, "", "");
        }

        /// <summary>
        /// Lists the mailboxes that can be migrated. A list passed by the caller wins. Otherwise
        /// the server's searchable mailboxes are used when its version is 2013 or later, LDAP when
        /// it is configured, and the login itself as a last resort.
        /// </summary>
        public override BrametraFindMailboxesResults FindMailboxes(IEnumerable<UserMailbox> mailboxes = null)
        {
            BrametraFindMailboxesResults results = new BrametraFindMailboxesResults();

            if (mailboxes != null)
            {
                foreach (UserMailbox m in mailboxes)
                {
                    // A blank name falls back to the SMTP address so that every entry has
                    // something to display.
                    results.Mailboxes.Add(new EwsMailbox(this, string.IsNullOrWhiteSpace(m.Name) ? m.SmtpAddress : m.Name, m.SmtpAddress, m.Password, m.RecipientType, m.UserGuid));
                }
                return results;
            }

            try
            {
                // Any failure during discovery is swallowed, and the fallback below then supplies
                // at least one mailbox.
                if (ewsClient_.ExchangeService.RequestedServerVersion >= ExchangeVersion.Exchange2013)
                {
                    HashSet<string> emailAddresses = new HashSet<string>();
                    // The same SMTP address can come back more than once; the set keeps only the
                    // first entry for each address.
                    foreach (SearchableMailbox mailbox in ewsClient_.GetSearchableMailboxes(null, false).SearchableMailboxes)
                    {
                        if (!emailAddresses.Contains(mailbox.SmtpAddress))
                        {
                            results.Mailboxes.Add(new EwsMailbox(this, mailbox.DisplayName, mailbox.SmtpAddress, null, "", ""));
                            emailAddresses.Add(mailbox.SmtpAddress);
                        }
                    }
                }
                else if (ewsConfig_.LDAPSettings != null)
                {
                    GetEmailAddressViaLDAP(results);
                }
            }
            catch (Exception)
            {
            }

            // If discovery found nothing, the login's own mailbox is listed. Its email is filled
            // only when the username contains '@', as in "user@host"; otherwise it stays null.
            if (results.Mailboxes.Count == 0)
            {
                string email = ewsConfig_.Username.Contains('@') ? ewsConfig_.Username : null;
                results.Mailboxes.Add(new EwsMailbox(this, ewsConfig_.Username, email, null, "", ""));
            }

            results.TotalCount = results.Mailboxes.Count;
            return results;
        }

        /// <summary>
        /// Searches the configured LDAP domain for user objects and adds each one that has a mail
        /// attribute and whose name does not start with one of the listed system-mailbox prefixes,
        /// once per address.
        /// </summary>
        private void GetEmailAddressViaLDAP(BrametraFindMailboxesResults results)
        {
            HashSet<string> emailAddresses = new HashSet<string>();

            // The directory is bound with the separate LDAP credentials from the config, not with
            // the mailbox login.
            DirectorySearcher ds = new DirectorySearcher(new DirectoryEntry("LDAP://" + ewsConfig_.LDAPSettings.Domain, ewsConfig_.LDAPSettings.Username, ewsConfig_.LDAPSettings.Password));
            ds.Filter = "(objectClass=user)";

            string name = null;
            string emailAddress = null;
            foreach (SearchResult sr in ds.FindAll())
            {
                name = null;
                emailAddress = null;

                // Only the first value of each multi-valued attribute is used.
                if (sr.Properties["mail"].Count > 0)
                {
                    emailAddress = sr.Properties["mail"][0].ToString();
                }

                if (sr.Properties["name"].Count > 0)
                {
                    name = sr.Properties["name"][0].ToString();
                }

                if (!string.IsNullOrEmpty(emailAddress) && !name.StartsWith("SystemMailbox") && !name.StartsWith("DiscoverySearchMailbox") &&
                    !name.StartsWith("Migration") && !name.StartsWith("FederatedEmail") && !name.StartsWith("HealthMailbox"))
                {
                    // An empty name is replaced by the address before the mailbox is added.
                    if (string.IsNullOrEmpty(name))
                    {
                        name = emailAddress;
                    }
                    if (!emailAddresses.Contains(emailAddress))
                    {
                        results.Mailboxes.Add(new EwsMailbox(this, name, emailAddress, null, "", ""));
                        emailAddresses.Add(emailAddress);
                    }
                }
            }
        }

        /// <summary>
        /// Folder search with a filter. An equality on the well-known name is answered from the
        /// saved maps or a direct bind, and restore mapping options can reroute it; a display-name
        /// equality checks the mapping options and then searches; anything else becomes a plain
        /// server search.
        /// </summary>
        public override BrametraFindFoldersResults FindFolders(BrametraFolderId parentFolderId, BrametraSearchFilter searchFilter, BrametraFolderView view)
        {
            FolderId parentId = TranslateFolderId(parentFolderId);
            FolderView folderView = Translater.TranslateFolderView(view);
            BrametraSearchFilter.IsEqualTo equalTo = searchFilter as BrametraSearchFilter.IsEqualTo;
            // An empty result tells the caller the folder is not here. Under the mailbox root this
            // is how the restore options send archive, recoverable-items and historical folders
            // elsewhere.
            if (equalTo != null && equalTo.PropertyDefinition == BrametraFolderSchema.WellKnownFolderName)
            {
                if (ewsConfig_.RestoreFolderMappingOptions != null)
                {
                    if (parentFolderId.WellknownFolderName != null)
                    {
                        if (parentFolderId.WellknownFolderName.Value == BrametraWellKnownFolderName.MsgFolderRoot)
                        {
                            // The filter value is cast straight to the well-known-name enum, so
                            // this branch expects the filter to carry that type.
                            BrametraWellKnownFolderName wkn = (BrametraWellKnownFolderName)equalTo.Value;
                            if (wkn == BrametraWellKnownFolderName.ArchiveMsgFolderRoot
                                || wkn == BrametraWellKnownFolderName.ArchiveRecoverableItemsRoot)
                            {
                                // With archives going into the main mailbox, the archive roots are
                                // reported as absent, so nothing is looked up under that name.
                                if (ewsConfig_.RestoreFolderMappingOptions.InPlaceArchivesTarget == BrametraRestoreFolderMappingOptions.InPlaceArchivesTargets.MainMailbox)
                                {
                                    return new BrametraFindFoldersResults();
                                }
                            }

                            if (wkn == BrametraWellKnownFolderName.RecoverableItemsRoot
                                || wkn == BrametraWellKnownFolderName.RecoverableItemsPurges
                                || wkn == BrametraWellKnownFolderName.RecoverableItemsDeletions
                                || wkn == BrametraWellKnownFolderName.RecoverableItemsVersions)
                            {
                                // Likewise, when recoverable items go into the main Recoverable
                                // Items, the recoverable-items names are reported as absent here.
                                if (ewsConfig_.RestoreFolderMappingOptions.RecoverableItemsTarget == BrametraRestoreFolderMappingOptions.RecoverableItemsTargets.MainRecoverableItems)
                                {
                                    return new BrametraFindFoldersResults();
                                }
                            }

                            if (wkn == BrametraWellKnownFolderName.HistoricalItems)
                            {
                                // With historical items mapped to the mailbox root, a lookup for
                                // that folder returns the root folder instead.
                                if (ewsConfig_.RestoreFolderMappingOptions.HistoricalItemsTarget == BrametraRestoreFolderMappingOptions.HistoricalItemsTargets.MailboxRoot)
                                {
                                    return _FindRootFolder();
                                }
                            }
                            // A search whose parent is the historical-items folder itself returns
                            // nothing.
                            var historicalItemsId = GetUniqueIdForWellknownName(BrametraWellKnownFolderName.HistoricalItems);
                            if (!string.IsNullOrEmpty(historicalItemsId) && historicalItemsId == parentId.UniqueId)
                            {
                                return new BrametraFindFoldersResults();
                            }
                        }
                    }
                }
                BrametraFindFoldersResults results = new BrametraFindFoldersResults();
                // The saved id avoids a second lookup. A name that was not saved is bound directly
                // under the parent's mailbox, and a failed bind just leaves f null.
                string uniqueId = GetUniqueIdForWellknownName((BrametraWellKnownFolderName)equalTo.Value);
                Folder f = null;
                if (string.IsNullOrEmpty(uniqueId))
                {
                    try
                    {
                        f = ewsClient_.BindFolder(Translater.TranslateFolderId(new EwsFolderId(this, (BrametraWellKnownFolderName)equalTo.Value, ((EwsFolderId)parentFolderId).Mailbox)), true);
                    }
                    catch
                    {
                        // not critical if failed!
                        // we just want to get this folder just in the case that it exists so that it will be migrated.
                    }
                }
                else
                {
                    f = ewsClient_.BindFolder(uniqueId);
                }
                if (f != null)
                {
                    results.Folders.Add(new EwsFolder(this, f));
                }

                // At most one folder is found, so the paging fields show a single complete page:
                // offset and total are both 0 or 1.
                results.MoreAvailable = false;
                results.NextPageOffset = results.Folders.Count;
                results.TotalCount = results.Folders.Count;
                return results;
            }

            else if (equalTo != null && equalTo.PropertyDefinition == BrametraFolderSchema.DisplayName)
            {
                // A display-name lookup under the mailbox root is compared with the display names
                // saved for the archive, recoverable-items and historical folders, because these
                // special folders can only be recognised by name here.
                string folderName = (string)equalTo.Value;

                if (ewsConfig_.RestoreFolderMappingOptions != null)
                {
                    if (parentFolderId.WellknownFolderName != null)
                    {
                        if (parentFolderId.WellknownFolderName.Value == BrametraWellKnownFolderName.MsgFolderRoot)
                        {
                            // When archives are restored into their own archive folder, a folder
                            // under the root with an archive root's display name is reported as
                            // absent.
                            if (ewsConfig_.RestoreFolderMappingOptions.InPlaceArchivesTarget == BrametraRestoreFolderMappingOptions.InPlaceArchivesTargets.InPlaceArchivesFolder)
                            {
                                string archiveRootFolder = GetDisplayNameForWellknownName(BrametraWellKnownFolderName.ArchiveMsgFolderRoot);
                                string archiveRecoverableItemsFolder = GetDisplayNameForWellknownName(BrametraWellKnownFolderName.ArchiveRecoverableItemsRoot);
                                if ((!string.IsNullOrEmpty(archiveRootFolder) && folderName == archiveRootFolder)
                                    || (!string.IsNullOrEmpty(archiveRecoverableItemsFolder) && folderName == archiveRecoverableItemsFolder))
                                {
                                    return new BrametraFindFoldersResults();
                                }
                            }

                            // When recoverable items go into the Recoverable Items folder, a
                            // folder named like its root is reported as absent under the mailbox
                            // root.
                            if (ewsConfig_.RestoreFolderMappingOptions.RecoverableItemsTarget == BrametraRestoreFolderMappingOptions.RecoverableItemsTargets.RecoverableItemsFolder)
                            {
                                string recoverableItemsRootFolder = GetDisplayNameForWellknownName(BrametraWellKnownFolderName.RecoverableItemsRoot);
                                if (!string.IsNullOrEmpty(recoverableItemsRootFolder) && folderName == recoverableItemsRootFolder)
                                {
                                    return new BrametraFindFoldersResults();
                                }
                            }

                            // A historical-items folder mapped to the mailbox root returns the
                            // root itself.
                            if (ewsConfig_.RestoreFolderMappingOptions.HistoricalItemsTarget == BrametraRestoreFolderMappingOptions.HistoricalItemsTargets.MailboxRoot
                                && folderName == HistoricalItemsFolderName)
                            {
                                return _FindRootFolder();
                            }
                        }
                    }
                }

                // Ordinary display-name searches are passed to the server with the caller's filter
                // and view.
                SearchFilter filter = Translater.TranslateSearchFilter(searchFilter);
                FindFoldersResults results = ewsClient_.FindFolders(parentId, filter, folderView);
                return Translater.TranslateFindFoldersResults(this, results);
            }

            else
            {
                SearchFilter filter = Translater.TranslateSearchFilter(searchFilter);
                FindFoldersResults results = ewsClient_.FindFolders(parentId, filter, folderView);
                return Translater.TranslateFindFoldersResults(this, results);
            }
        }

        /// <summary>
        /// Folder id translation for restores. When archives are restored into the main mailbox, an
        /// archive well-known id keeps its already-built FolderID; every other id goes through the
        /// common translator.
        /// </summary>
        private FolderId TranslateFolderId(BrametraFolderId folderId)
        {
            if (folderId.WellknownFolderName != null)
            {
                // Only the archive root, the archive recoverable-items root and its three
                // subfolders take this path.
                if (folderId.WellknownFolderName.Value == BrametraWellKnownFolderName.ArchiveMsgFolderRoot
                    || folderId.WellknownFolderName.Value == BrametraWellKnownFolderName.ArchiveRecoverableItemsRoot
                    || folderId.WellknownFolderName.Value == BrametraWellKnownFolderName.ArchiveRecoverableItemsDeletions
                    || folderId.WellknownFolderName.Value == BrametraWellKnownFolderName.ArchiveRecoverableItemsPurges
                    || folderId.WellknownFolderName.Value == BrametraWellKnownFolderName.ArchiveRecoverableItemsVersions)
                {
                    if (ewsConfig_.RestoreFolderMappingOptions != null)
                    {
                        if (ewsConfig_.RestoreFolderMappingOptions.RestoreInPlaceArchives
                            && ewsConfig_.RestoreFolderMappingOptions.InPlaceArchivesTarget == BrametraRestoreFolderMappingOptions.InPlaceArchivesTargets.MainMailbox)
                        {
                            return ((EwsFolderId)folderId).FolderID;
                        }
                    }
                }
            }
            return Translater.TranslateFolderId(folderId);
        }

        /// <summary>
        /// Wraps the open mailbox's root folder as a single-folder result, with the paging fields
        /// set for one complete page.
        /// </summary>
        private BrametraFindFoldersResults _FindRootFolder()
        {
            BrametraMailbox mailbox = OpenMailbox();
            BrametraFindFoldersResults results = new BrametraFindFoldersResults();
            results.Folders.Add(mailbox.GetRootFolder());
            results.MoreAvailable = false;
            results.NextPageOffset = results.Folders.Count;
            results.TotalCount = results.Folders.Count;
            return results;
        }

        /// <summary>
        /// Lists the direct children of a folder. In archive-only mode the main mailbox root yields
        /// no children of its own. With the sync API the children come from _folderTree, otherwise
        /// from the server. Under the mailbox root, the recoverable-items and archive roots are
        /// then added as extra children, depending on DownloadMode and DownloadRecoverableItems.
        /// </summary>
        public override BrametraFindFoldersResults FindFolders(BrametraFolderId parentFolderId, BrametraFolderView view)
        {
            FolderId parentId = TranslateFolderId(parentFolderId);
            FolderView folderView = Translater.TranslateFolderView(view);
            FindFoldersResults exchangeFoldersResults = null;
            BrametraFindFoldersResults results = null;

            // In archive-only mode the main mailbox folders are skipped, but the archive roots are
            // still added further down.
            if (parentId.FolderName != null && parentId.FolderName == WellKnownFolderName.MsgFolderRoot && ewsConfig_.DownloadMode == EwsConfig.DownloadModes.DownloadArchiveMailbox) //skip getting main mailbox folders
            {
                results = new BrametraFindFoldersResults();
            }
            else if (_useSyncAPI)
            {
                // The tree is keyed by unique id, so a folder given only by well-known name is
                // first resolved through the saved map. A parent with no entry in the tree yields
                // an empty list.
                var uniqueId = GetFolderUniqueId(parentId);
                results = new BrametraFindFoldersResults();
                if (_folderTree.ContainsKey(uniqueId))
                {
                    foreach (var folder in _folderTree[uniqueId])
                    {
                        results.Folders.Add(folder);
                    }
                }
            }
            else
            {
                // Without the sync API the view is used directly, so a parent with more children
                // than the view's page size returns only the first page.
                exchangeFoldersResults = ewsClient_.FindFolders(parentId, folderView);

                // Some restrictions on folders deep down the hierarchy are necessary to reduce the number of iterations of the recursion
                // skip [Recoverable Items] \Calendar Logging, Direct Load, Sharing, System
                if (parentFolderId.WellknownFolderName != null)
                {
                    // The same Recoverable Items rule that SyncFolderHierarchy applies: only
                    // Deletions, Versions and Purges, main or archive, survive under either
                    // recoverable-items root.
                    if (parentFolderId.WellknownFolderName.Value == BrametraWellKnownFolderName.RecoverableItemsRoot
                        || parentFolderId.WellknownFolderName.Value == BrametraWellKnownFolderName.ArchiveRecoverableItemsRoot)
                    {
                        var allowedWkn = new HashSet<WellKnownFolderName>
                        {
                            WellKnownFolderName.RecoverableItemsDeletions,
                            WellKnownFolderName.RecoverableItemsVersions,
                            WellKnownFolderName.RecoverableItemsPurges,

                            WellKnownFolderName.ArchiveRecoverableItemsDeletions,
                            WellKnownFolderName.ArchiveRecoverableItemsVersions,
                            WellKnownFolderName.ArchiveRecoverableItemsPurges
                        };

                        // The loop runs backwards so that RemoveAt does not shift the positions of
                        // entries not yet visited.
                        for (int i = (exchangeFoldersResults.Folders.Count - 1); i >= 0; --i)
                        {
                            Folder folder = exchangeFoldersResults.Folders[i];
                            if (folder.WellKnownFolderName != null)
                            {
                                if (allowedWkn.Contains(folder.WellKnownFolderName.Value))
                                {
                                    continue;
                                }
                            }
                            exchangeFoldersResults.Folders.RemoveAt(i);
                        }
                    }
                }

                // Only the filtered server result is translated; the sync branch already holds
                // EwsFolder objects.
                results = Translater.TranslateFindFoldersResults(this, exchangeFoldersResults);
            }


            // Recoverable Items is not a child of the message root on the server, so it is bound
            // and added here when the main mailbox is being downloaded and recoverable items are
            // requested.
            if (parentId.FolderName != null)
            {
                if (parentId.FolderName.Value == WellKnownFolderName.MsgFolderRoot)
                {
                    // Main Recoverable Items
                    if (ewsConfig_.DownloadMode == EwsConfig.DownloadModes.DownloadBothMaiboxes || ewsConfig_.DownloadMode == EwsConfig.DownloadModes.DownloadMainMailbox)
                    {
                        if (ewsConfig_.DownloadRecoverableItems)
                        {
                            _AddAdditionalFolder(results, Translater.TranslateFolderId(NewBrametraFolderId(BrametraWellKnownFolderName.RecoverableItemsRoot)));
                        }
                    }
                }

            }

            if (parentId.FolderName != null)
            {
                if (parentId.FolderName.Value == WellKnownFolderName.MsgFolderRoot)
                {
                    // Archive Mailbox
                    if (ewsConfig_.DownloadMode == EwsConfig.DownloadModes.DownloadBothMaiboxes || ewsConfig_.DownloadMode == EwsConfig.DownloadModes.DownloadArchiveMailbox)
                    {
                        // The archive roots are added only when Open found an archive and saved
                        // its root id.
                        if (!string.IsNullOrEmpty(GetUniqueIdForWellknownName(BrametraWellKnownFolderName.ArchiveMsgFolderRoot)))
                        {
                            _AddAdditionalFolder(results, Translater.TranslateFolderId(NewBrametraFolderId(BrametraWellKnownFolderName.ArchiveMsgFolderRoot)));

                            // Archive Recoverable Items
                            if (ewsConfig_.DownloadRecoverableItems)
                            {
                                _AddAdditionalFolder(results, Translater.TranslateFolderId(NewBrametraFolderId(BrametraWellKnownFolderName.ArchiveRecoverableItemsRoot)));
                            }
                        }
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Prefers the folder id's own unique id. A well-known-only id is mapped through the saved
        /// names, and an id that has neither throws.
        /// </summary>
        private string GetFolderUniqueId(FolderId folderId)
        {
            if (string.IsNullOrEmpty(folderId.UniqueId))
            {
                if (folderId.FolderName == null)
                {
                    throw new BrametraException("FolderId has not got neither UniqueID or WellknownName");
                }

                // The indexer throws KeyNotFoundException when Open did not save this well-known
                // name.
                return wellknownNameToUniqueId[Translater.TranslateWellKnownFolderName(folderId.FolderName).Value];
            }

            return folderId.UniqueId;
        }

        /// <summary>
        /// Binds one folder with the same property set the sync uses and appends it to the result
        /// only if the server reports success, bumping TotalCount by one to match.
        /// </summary>
        private void _AddAdditionalFolder(BrametraFindFoldersResults result, FolderId folderId)
        {
            PropertySet ps = new PropertySet(BasePropertySet.IdOnly);
            ps.Add(FolderSchema.DisplayName);
            ps.Add(FolderSchema.FolderClass);
            ps.Add(FolderSchema.ParentFolderId);
            ps.Add(FolderSchema.WellKnownFolderName);
            ps.Add(FolderSchema.ChildFolderCount);
            ps.Add(FolderSchema.TotalCount);
            ServiceResponseCollection<GetFolderResponse> responses = ewsClient_.BindToFolders(new FolderId[] { folderId }, ps);
            if (responses.OverallResult == ServiceResult.Success)
            {
                Folder exchangeFolder = responses[0].Folder;
                result.Folders.Add(new EwsFolder(this, exchangeFolder));
                ++result.TotalCount;
            }
        }

        /// <summary>
        /// Finds one child folder, first by well-known name and then by display name. The first
        /// attempt counts only when exactly one folder comes back; the display-name attempt accepts
        /// the first of any matches.
        /// </summary>
        public override BrametraFolder FindFolder(BrametraFolderId parentFolderId, BrametraWellKnownFolderName? wellknownName, string displayName)
        {
            BrametraSearchFilter searchFilter;
            BrametraFindFoldersResults results;
            if (wellknownName != null)
            {
                searchFilter = new BrametraSearchFilter.IsEqualTo(BrametraFolderSchema.WellKnownFolderName, wellknownName);
                results = FindFolders(parentFolderId, searchFilter, new BrametraFolderView(1));
                // A result of zero, such as the empty results that restore mapping returns, falls
                // through to the display-name search.
                if (results.TotalCount == 1)
                {
                    return results.Folders[0];
                }
            }

            searchFilter = new BrametraSearchFilter.IsEqualTo(BrametraFolderSchema.DisplayName, displayName);
            results = FindFolders(parentFolderId, searchFilter, new BrametraFolderView(1));
            if (results.TotalCount >= 1)
            {
                return results.Folders[0];
            }

            return null;
        }

        /// <summary>
        /// Adds the class, search key and change key that later item handling relies on, then runs
        /// the filtered search through the search-filter path.
        /// </summary>
        internal override BrametraFindItemsResults<BrametraItem> FindItems(BrametraFolderId parentFolderId, BrametraSimpleSearchFilter simpleSearchFilter, BrametraItemView view)
        {
            view.PropertySet.Add(BrametraItemSchema.ItemClass);
            view.PropertySet.Add(BrametraItemSchema.SearchKey);
            view.PropertySet.Add(BrametraItemSchema.ChangeKey);
            return FindItemsForExchange2007(parentFolderId, simpleSearchFilter, view);
        }

        /// <summary>
        /// Builds a text query from the simple filter and runs it as a query-string search in the
        /// parent folder.
        /// </summary>
        private BrametraFindItemsResults<BrametraItem> FindItemsForExchange2010AndAbove(BrametraFolderId parentFolderId, BrametraSimpleSearchFilter simpleSearchFilter, BrametraItemView view)
        {
            FolderId parentId = Translater.TranslateFolderId(parentFolderId);
            ItemView itemView = Translater.TranslateItemView(view);
            string queryString = BuildQueryString(simpleSearchFilter);
            FindItemsResults<Item> results = ewsClient_.FindItems(parentId, queryString, itemView);
            return Translater.TranslateFindItemsResults(this, results);
        }

        /// <summary>
        /// Concatenates the fragment for each filter entry. Every fragment that is not empty ends
        /// with a space, so fragments join as implicit AND terms, for example "Subject:(\"a\"*)
        /// Size:&gt;=10 ".
        /// </summary>
        private string BuildQueryString(BrametraSimpleSearchFilter simpleSearchFilter)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, object> item in simpleSearchFilter.Filters)
            {
                sb.Append(BuildQueryString(item));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Sends each entry to the builder for its filter type; an unknown filter type throws
        /// NotImplementedException.
        /// </summary>
        private string BuildQueryString(KeyValuePair<string, object> item)
        {
            if (item.Value is BrametraSimpleSearchFilter.SimpleStringFilter)
            {
                return BuildQueryString(item.Key, (BrametraSimpleSearchFilter.SimpleStringFilter)item.Value);
            }
            else if (item.Value is BrametraSimpleSearchFilter.SimpleDateTimeFilter)
            {
                return BuildQueryString(item.Key, (BrametraSimpleSearchFilter.SimpleDateTimeFilter)item.Value);
            }
            else if (item.Value is BrametraSimpleSearchFilter.SimpleIntFilter)
            {
                return BuildQueryString(item.Key, (BrametraSimpleSearchFilter.SimpleIntFilter)item.Value);
            }
            else if (item.Value is BrametraSimpleSearchFilter.SimpleBooleanFilter)
            {
                return BuildQueryString(item.Key, (BrametraSimpleSearchFilter.SimpleBooleanFilter)item.Value);
            }
            else if (item.Value is BrametraSimpleSearchFilter.SimpleKindFilter)
            {
                return BuildQueryString((BrametraSimpleSearchFilter.SimpleKindFilter)item.Value);
            }
            throw new NotImplementedException();
        }

        /// <summary>
        /// A null value gives an empty fragment; otherwise it produces "criteria:Value ", for
        /// example "IsFlagged:True ".
        /// </summary>
        private string BuildQueryString(string criteria, BrametraSimpleSearchFilter.SimpleBooleanFilter simpleBooleanFilter)
        {
            if (simpleBooleanFilter.Value == null)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();
            sb.Append(criteria);
            sb.Append(":");
            sb.Append(simpleBooleanFilter.Value);
            sb.Append(" ");
            return sb.ToString();
        }

        /// <summary>
        /// Renders an integer filter. For instance, equals 5 on "Size" gives "Size:5 ", not-equal
        /// gives "NOT Size:5 ", less-than-or-equal gives "Size:&lt;=5 ", and between 5 and 10 gives
        /// "Size:5..10 ". A null value gives an empty fragment.
        /// </summary>
        private string BuildQueryString(string criteria, BrametraSimpleSearchFilter.SimpleIntFilter simpleIntFilter)
        {
            if (simpleIntFilter.Value == null)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();
            // Negation is put in front of the criteria, so the not-equal case reuses the same
            // value rendering as the equal case.
            if (simpleIntFilter.Condition == BrametraSimpleSearchFilter.SimpleIntFilter.ConditionsIds.kIsNotEqualTo)
            {
                sb.Append("NOT ");
            }
            sb.Append(criteria);
            sb.Append(":");

            switch (simpleIntFilter.Condition)
            {
                case BrametraSimpleSearchFilter.SimpleIntFilter.ConditionsIds.kIsEqualTo:
                case BrametraSimpleSearchFilter.SimpleIntFilter.ConditionsIds.kIsNotEqualTo:
                    sb.Append(simpleIntFilter.Value);
                    break;

                case BrametraSimpleSearchFilter.SimpleIntFilter.ConditionsIds.kIsLessThanOrEqualTo:
                    sb.Append("<=");
                    sb.Append(simpleIntFilter.Value);
                    break;

                case BrametraSimpleSearchFilter.SimpleIntFilter.ConditionsIds.kIsGreaterThanOrEqualTo:
                    sb.Append(">=");
                    sb.Append(simpleIntFilter.Value);
                    break;

                case BrametraSimpleSearchFilter.SimpleIntFilter.ConditionsIds.kIsGreaterThan:
                    sb.Append(">");
                    sb.Append(simpleIntFilter.Value);
                    break;

                case BrametraSimpleSearchFilter.SimpleIntFilter.ConditionsIds.kIsLessThan:
                    sb.Append("<");
                    sb.Append(simpleIntFilter.Value);
                    break;

                // Value2 is read with .Value, so a between filter must carry its upper bound.
                case BrametraSimpleSearchFilter.SimpleIntFilter.ConditionsIds.kBetween:
                    sb.Append(simpleIntFilter.Value);
                    sb.Append("..");
                    sb.Append(simpleIntFilter.Value2.Value);
                    break;

                default:
                    throw new NotImplementedException();
            }

            sb.Append(" ");
            return sb.ToString();
        }

        /// <summary>
        /// Renders "Kind:&lt;kind&gt; ", or nothing when no kind is set.
        /// </summary>
        private string BuildQueryString(BrametraSimpleSearchFilter.SimpleKindFilter simpleKindFilter)
        {
            if (simpleKindFilter.Kind == null)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("Kind:");
            sb.Append(simpleKindFilter.Kind);
            sb.Append(" ");

            return sb.ToString();
        }

        /// <summary>
        /// Renders a date filter with the invariant short date format. On gives
        /// "Received:MM/dd/yyyy ", After plus Before gives a from..to range, After alone gives
        /// "&gt;=" and Before alone gives "&lt;=". An empty filter gives nothing.
        /// </summary>
        private string BuildQueryString(string criteria, BrametraSimpleSearchFilter.SimpleDateTimeFilter simpleDateTimeFilter)
        {
            if (simpleDateTimeFilter.On == null && simpleDateTimeFilter.After == null && simpleDateTimeFilter.Before == null)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();
            // The "Created" criteria is written as "Received" in the query text.
            if (criteria == "Created")
            {
                // Created is known as "Received" in Exchange 2010
                sb.Append("Received");
            }
            else
            {
                sb.Append(criteria);
            }
            sb.Append(":");

            // On takes priority: when it is set, After and Before are ignored.
            if (simpleDateTimeFilter.On != null)
            {
                sb.Append(simpleDateTimeFilter.On.Value.ToString("d", System.Globalization.DateTimeFormatInfo.InvariantInfo));
            }
            else if (simpleDateTimeFilter.After != null)
            {
                if (simpleDateTimeFilter.Before != null)
                {
                    sb.Append(simpleDateTimeFilter.After.Value.ToString("d", System.Globalization.DateTimeFormatInfo.InvariantInfo));
                    sb.Append("..");
                    sb.Append(simpleDateTimeFilter.Before.Value.ToString("d", System.Globalization.DateTimeFormatInfo.InvariantInfo));
                }
                else
                {
                    sb.Append(">=");
                    sb.Append(simpleDateTimeFilter.After.Value.ToString("d", System.Globalization.DateTimeFormatInfo.InvariantInfo));
                }
            }
            else
            {
                // This is reached only when Before is set, because the all-null case has already
                // returned.
                sb.Append("<=");
                sb.Append(simpleDateTimeFilter.Before.Value.ToString("d", System.Globalization.DateTimeFormatInfo.InvariantInfo));
            }

            sb.Append(" ");
            return sb.ToString();
        }

        /// <summary>
        /// Combines a contains part and a negated does-not-contain part, e.g. From:("a"*) NOT
        /// From:("b"*). A filter with both lists empty gives an empty fragment.
        /// </summary>
        private string BuildQueryString(string criteria, BrametraSimpleSearchFilter.SimpleStringFilter simpleStringFilter)
        {
            StringBuilder sb = new StringBuilder();
            if (simpleStringFilter.Contains.Count > 0)
            {
                sb.Append(BuildQueryString(criteria, simpleStringFilter.Contains));
            }
            if (simpleStringFilter.DoesNotContain.Count > 0)
            {
                sb.Append("NOT ");
                sb.Append(BuildQueryString(criteria, simpleStringFilter.DoesNotContain));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Joins the terms with OR, each one quoted and followed by a prefix wildcard. The flag
        /// turns true after the first term, so the separator comes before every later term:
        /// ["a","b"] gives criteria:("a"* OR "b"*).
        /// </summary>
        private string BuildQueryString(string criteria, List<string> list)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(criteria);
            sb.Append(":(");

            bool isFirst = false;
            foreach (string item in list)
            {
                if (isFirst)
                {
                    sb.Append(" OR ");
                }
                else
                {
                    isFirst = true;
                }
                sb.Append("\"");
                sb.Append(item);
                sb.Append("\"*");
            }

            sb.Append(") ");
            return sb.ToString();
        }

        /// <summary>
        /// Item search using search filters. Subject, body, date, kind, size and flag go to the
        /// server as one filter; sender, recipient and smart-date checks are added as extra view
        /// properties and applied here once the page has arrived.
        /// </summary>
        private BrametraFindItemsResults<BrametraItem> FindItemsForExchange2007(BrametraFolderId parentFolderId, BrametraSimpleSearchFilter simpleSearchFilter, BrametraItemView view)
        {
            FolderId parentId = TranslateFolderId(parentFolderId);
            ItemView itemView = Translater.TranslateItemView(view);
            // A null filter means there are no server-side conditions, and the plain FindItems
            // overload is used below.
            BrametraSearchFilter searchFilter = BuildSearchFilterForExchange2007(simpleSearchFilter);
            // The first SearchFilter is used to determine what should be searched, emails in this folder, etc. Less strict than itemView.
            SearchFilter sf = null;
            if (searchFilter != null)
                sf = Translater.TranslateSearchFilter(searchFilter);
            // Supports NOT Aggregate operator and Better strictness than views
            bool useClientSideFiltering = AddClientSideFiltersToItemView(itemView, simpleSearchFilter);
            // Used to find items in this folder. More strict than the first SearchFilter
            FindItemsResults<Item> results = (sf != null) ? ewsClient_.FindItems(parentId, sf, itemView) : ewsClient_.FindItems(parentId, itemView);
            // Client-side filtering replaces the normal translation because items that fail the
            // checks have to be dropped from the page.
            if (useClientSideFiltering)
            {
                return ApplyClientSideFilters(simpleSearchFilter, results);
            }
            return Translater.TranslateFindItemsResults(this, results);
        }

        /// <summary>
        /// Filters one page of server results on the client. The page's MoreAvailable is kept so
        /// the caller still pages through the folder, but the offset is cleared and the total
        /// becomes unknown, because items were dropped.
        /// </summary>
        private BrametraFindItemsResults<BrametraItem> ApplyClientSideFilters(BrametraSimpleSearchFilter simpleSearchFilter, FindItemsResults<Item> fir)
        {
            BrametraFindItemsResults<BrametraItem> brametraItems = new BrametraFindItemsResults<BrametraItem>();
            brametraItems.MoreAvailable = fir.MoreAvailable;
            brametraItems.NextPageOffset = null;
            // -1 marks the total as unknown after filtering; an empty server page stays 0.
            brametraItems.TotalCount = fir.TotalCount == 0 ? 0 : -1;
            BrametraItem brametraItem;
            foreach (Item item in fir)
            {
                // Smart date checks the date that matters for each item type: the start for
                // appointments, the received time for messages, and the last-modified time for
                // anything else or when the expected property was not loaded.
                if (simpleSearchFilter.SmartDateTime.On != null || simpleSearchFilter.SmartDateTime.Before != null || simpleSearchFilter.SmartDateTime.After != null)
                {
                    DateTime dt;
                    if (item is Appointment && item.TryGetProperty(AppointmentSchema.Start, out dt))
                    {
                        if (!IsFilterPassed(simpleSearchFilter.SmartDateTime, ((Appointment)item).Start))
                        {
                            continue;
                        }
                    }
                    else if (item is EmailMessage && item.TryGetProperty(ItemSchema.DateTimeReceived, out dt))
                    {
                        if (!IsFilterPassed(simpleSearchFilter.SmartDateTime, ((EmailMessage)item).DateTimeReceived))
                        {
                            continue;
                        }
                    }
                    else if (!IsFilterPassed(simpleSearchFilter.SmartDateTime, item.LastModifiedTime))
                    {
                        // The fallback to last-modified time also covers appointments and messages
                        // whose typed date property was not returned.
                        continue;
                    }
                }

                // Sender and recipient checks apply only to email messages; other item types pass
                // them.
                if (simpleSearchFilter.From.Contains.Count > 0 || simpleSearchFilter.From.DoesNotContain.Count > 0)
                {
                    if (item is EmailMessage)
                    {
                        if (!IsFilterPassed(simpleSearchFilter.From, ((EmailMessage)item).From))
                        {
                            continue;
                        }
                    }
                }

                if (simpleSearchFilter.To.Contains.Count > 0 || simpleSearchFilter.To.DoesNotContain.Count > 0)
                {
                    if (item is EmailMessage)
                    {
                        if (!IsFilterPassed(simpleSearchFilter.To, ((EmailMessage)item).DisplayTo))
                        {
                            continue;
                        }
                    }
                }

                if (simpleSearchFilter.Cc.Contains.Count > 0 || simpleSearchFilter.Cc.DoesNotContain.Count > 0)
                {
                    if (item is EmailMessage)
                    {
                        if (!IsFilterPassed(simpleSearchFilter.Cc, ((EmailMessage)item).DisplayCc))
                        {
                            continue;
                        }
                    }
                }

                if (simpleSearchFilter.Bcc.Contains.Count > 0 || simpleSearchFilter.Bcc.DoesNotContain.Count > 0)
                {
                    if (item is EmailMessage)
                    {
                        // Bcc recipients have no display string, so one is built in the form "Name
                        // <address>; Name <address>" for the substring match.
                        if (!IsFilterPassed(simpleSearchFilter.Bcc, String.Join("; ", ((EmailMessage)item).BccRecipients.Select(a => a.Name + " <" + a.Address + ">"))))
                        {
                            continue;
                        }
                    }
                }

                brametraItem = Translater.TranslateItem(this, item);
                brametraItems.Items.Add(brametraItem);
            }
            return brametraItems;
        }

        /// <summary>
        /// Compares only calendar dates, after converting to local time. On needs the same day,
        /// After is inclusive and Before is exclusive: with After = day 3 and Before = day 5, items
        /// on days 3 and 4 pass and day 5 fails.
        /// </summary>
        private bool IsFilterPassed(BrametraSimpleSearchFilter.SimpleDateTimeFilter sf, DateTime dt)
        {
            DateTime val = dt.ToLocalTime();
            if (sf.On != null)
            {
                if (sf.On.Value.Date != val.Date)
                {
                    return false;
                }
            }
            if (sf.After != null)
            {
                if (val.Date < sf.After.Value.Date)
                {
                    return false;
                }
            }
            if (sf.Before != null)
            {
                if (val.Date >= sf.Before.Value.Date)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// An empty string passes only when no "contains" terms are required. Otherwise any
        /// matching does-not-contain term rejects the item, and at least one contains term must
        /// match unless that list is empty.
        /// </summary>
        private bool IsFilterPassed(BrametraSimpleSearchFilter.SimpleStringFilter simpleStringFilter, String str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return simpleStringFilter.Contains.Count == 0;
            }
            else
            {
                if (IsOneOfStringsFoundInEmailAddress(simpleStringFilter.DoesNotContain, str))
                {
                    return false;
                }
                else
                {
                    if (simpleStringFilter.Contains.Count == 0 || IsOneOfStringsFoundInEmailAddress(simpleStringFilter.Contains, str))
                    {
                        return true;
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// The same rules for an address: a null address passes only when no contains terms are
        /// required, and a term may match either the name or the address.
        /// </summary>
        private bool IsFilterPassed(BrametraSimpleSearchFilter.SimpleStringFilter simpleStringFilter, EmailAddress emailAddress)
        {
            if (emailAddress == null)
            {
                return simpleStringFilter.Contains.Count == 0;
            }
            else
            {
                if (IsOneOfStringsFoundInEmailAddress(simpleStringFilter.DoesNotContain, emailAddress))
                {
                    return false;
                }
                else
                {
                    if (simpleStringFilter.Contains.Count == 0 || IsOneOfStringsFoundInEmailAddress(simpleStringFilter.Contains, emailAddress))
                    {
                        return true;
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Case-insensitive substring test under the invariant culture; an empty list never
        /// matches.
        /// </summary>
        private bool IsOneOfStringsFoundInEmailAddress(List<String> strings, String str)
        {
            foreach (String contain in strings)
            {
                if (str.IndexOf(contain, StringComparison.InvariantCultureIgnoreCase) != -1)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A term matches when it appears in either the display name or the address, and null parts
        /// are ignored.
        /// </summary>
        private bool IsOneOfStringsFoundInEmailAddress(List<String> strings, EmailAddress emailAddress)
        {
            foreach (String contain in strings)
            {
                if ((emailAddress.Name != null && emailAddress.Name.IndexOf(contain, StringComparison.InvariantCultureIgnoreCase) != -1)
                    || (emailAddress.Address != null && emailAddress.Address.IndexOf(contain, StringComparison.InvariantCultureIgnoreCase) != -1))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds to the view the properties that ApplyClientSideFilters reads and reports whether
        /// any client-side condition is active. Both methods must test the same conditions, or the
        /// filter will read properties that were never loaded.
        /// </summary>
        private bool AddClientSideFiltersToItemView(ItemView itemView, BrametraSimpleSearchFilter simpleSearchFilter)
        {
            bool useClientSideFiltering = false;
            if (simpleSearchFilter.From.Contains.Count > 0 || simpleSearchFilter.From.DoesNotContain.Count > 0)
            {
                itemView.PropertySet.Add(EmailMessageSchema.From);
                itemView.PropertySet.Add(EmailMessageSchema.Sender);
                useClientSideFiltering = true;
            }
            if (simpleSearchFilter.To.Contains.Count > 0 || simpleSearchFilter.To.DoesNotContain.Count > 0)
            {
                itemView.PropertySet.Add(ItemSchema.DisplayTo);
                useClientSideFiltering = true;
            }
            if (simpleSearchFilter.Cc.Contains.Count > 0 || simpleSearchFilter.Cc.DoesNotContain.Count > 0)
            {
                itemView.PropertySet.Add(ItemSchema.DisplayCc);
                useClientSideFiltering = true;
            }
            if (simpleSearchFilter.Bcc.Contains.Count > 0 || simpleSearchFilter.Bcc.DoesNotContain.Count > 0)
            {
                itemView.PropertySet.Add(EmailMessageSchema.BccRecipients);
                useClientSideFiltering = true;
            }
            if (simpleSearchFilter.SmartDateTime.On != null || simpleSearchFilter.SmartDateTime.Before != null || simpleSearchFilter.SmartDateTime.After != null)
            {
                itemView.PropertySet.Add(ItemSchema.DateTimeReceived);
                itemView.PropertySet.Add(AppointmentSchema.Start);
                useClientSideFiltering = true;
            }
            return useClientSideFiltering;
        }

        /// <summary>
        /// Joins the server-side conditions with AND. It returns null when there are none and the
        /// single filter itself when there is only one, so no needless collection is sent.
        /// </summary>
        private BrametraSearchFilter BuildSearchFilterForExchange2007(BrametraSimpleSearchFilter simpleSearchFilter)
        {
            List<BrametraSearchFilter> filters = new List<BrametraSearchFilter>();
            BrametraSearchFilter subjectFilter = simpleSearchFilter.Subject.BuildSearchFilter(BrametraItemSchema.Subject);
            if (subjectFilter != null)
            {
                filters.Add(subjectFilter);
            }

            BrametraSearchFilter bodyFilter = simpleSearchFilter.Body.BuildSearchFilter(BrametraItemSchema.Body);
            if (bodyFilter != null)
            {
                filters.Add(bodyFilter);
            }

            // Smart date matches if any of the three dates is in range, so the server returns a
            // superset and ApplyClientSideFilters narrows it to the date that fits each item type.
            // When smart date is set, the Created, Sent and Received filters are not applied.
            if (simpleSearchFilter.SmartDateTime.On != null || simpleSearchFilter.SmartDateTime.Before != null || simpleSearchFilter.SmartDateTime.After != null)
            {
                List<BrametraSearchFilter> innerFilters = new List<BrametraSearchFilter>();
                innerFilters.Add(BuildSearchFilter(simpleSearchFilter.SmartDateTime, BrametraItemSchema.LastModifiedTime));
                innerFilters.Add(BuildSearchFilter(simpleSearchFilter.SmartDateTime, BrametraItemSchema.DateTimeReceived));
                innerFilters.Add(BuildSearchFilter(simpleSearchFilter.SmartDateTime, BrametraAppointmentSchema.Start));
                filters.Add(new BrametraSearchFilter.SearchFilterCollection(BrametraLogicalOperator.Or, innerFilters));
            }
            else
            {
                // Created is matched against the received time, the same property the Received
                // filter uses.
                BrametraSearchFilter createdFilter = BuildSearchFilter(simpleSearchFilter.Created, BrametraItemSchema.DateTimeReceived);
                if (createdFilter != null)
                {
                    filters.Add(createdFilter);
                }

                BrametraSearchFilter sentFilter = BuildSearchFilter(simpleSearchFilter.Sent, BrametraItemSchema.DateTimeSent);
                if (sentFilter != null)
                {
                    filters.Add(sentFilter);
                }

                BrametraSearchFilter receivedFilter = BuildSearchFilter(simpleSearchFilter.Received, BrametraItemSchema.DateTimeReceived);
                if (receivedFilter != null)
                {
                    filters.Add(receivedFilter);
                }
            }

            BrametraSearchFilter kindFilter = simpleSearchFilter.Kind.BuildSearchFilter();
            if (kindFilter != null)
            {
                filters.Add(kindFilter);
            }

            BrametraSearchFilter sizeFilter = simpleSearchFilter.Size.BuildSearchFilter(BrametraItemSchema.Size);
            if (sizeFilter != null)
            {
                filters.Add(sizeFilter);
            }

            BrametraSearchFilter isFlaggedFilter = simpleSearchFilter.IsFlagged.BuildSearchFilter(BrametraItemSchema.FlagStatus);
            if (isFlaggedFilter != null)
            {
                filters.Add(isFlaggedFilter);
            }

            if (filters.Count == 0)
            {
                return null;
            }
            else if (filters.Count == 1)
            {
                return filters[0];
            }

            return new BrametraSearchFilter.SearchFilterCollection(BrametraLogicalOperator.And, filters);
        }

        /// <summary>
        /// Turns a date filter into a range on one property. On d becomes &gt;= d and &lt; d+1 day,
        /// so the whole day is covered. After and Before give an inclusive lower bound and an
        /// exclusive upper bound. An empty filter returns null.
        /// </summary>
        private BrametraSearchFilter BuildSearchFilter(BrametraSimpleSearchFilter.SimpleDateTimeFilter simpleDateTimeFilter, BrametraPropertyDefinition brametraPropertyDefinition)
        {
            if (simpleDateTimeFilter.On == null && simpleDateTimeFilter.After == null && simpleDateTimeFilter.Before == null)
            {
                return null;
            }

            DateTime? after = simpleDateTimeFilter.After;
            DateTime? before = simpleDateTimeFilter.Before;
            if (simpleDateTimeFilter.On != null)
            {
                after = simpleDateTimeFilter.On;
                before = after.Value.AddDays(1); // IsLessThan needs the next day to get the emails received "On" the specified date
            }

            if (after != null)
            {
                if (before != null)
                {
                    return new BrametraSearchFilter.SearchFilterCollection(BrametraLogicalOperator.And,
                        new BrametraSearchFilter.IsGreaterThanOrEqualTo(brametraPropertyDefinition, after),
                        new BrametraSearchFilter.IsLessThan(brametraPropertyDefinition, before));
                }
                else
                {
                    return new BrametraSearchFilter.IsGreaterThanOrEqualTo(brametraPropertyDefinition, after);
                }
            }

            if (before != null)
            {
                return new BrametraSearchFilter.IsLessThan(brametraPropertyDefinition, before);
            }

            // This is only reached if After and Before are both null after the On handling, which
            // the first check already excludes.
            throw new Exception("Date isn't set for filter");
        }

        /// <summary>
        /// Plain item listing. When a global simple search filter is configured, it takes over and
        /// the filtered path runs instead.
        /// </summary>
        public override BrametraFindItemsResults<BrametraItem> FindItems(BrametraFolderId parentFolderId, BrametraItemView view)
        {
            if (Config.SimpleSearchFilter != null) // If specified, override the standard FindItemsMethod
            {
                return FindItems(parentFolderId, Config.SimpleSearchFilter, view);
            }


            view.PropertySet.Add(BrametraItemSchema.ItemClass);
            view.PropertySet.Add(BrametraItemSchema.SearchKey);
            view.PropertySet.Add(BrametraItemSchema.ChangeKey);

            // The local TranslateFolderId is used so that archive folders restored into the main
            // mailbox resolve correctly.
            FolderId parentId = TranslateFolderId(parentFolderId);
            ItemView itemView = Translater.TranslateItemView(view);
            FindItemsResults<Item> results = null;
            try
            {
                results = ewsClient_.FindItems(parentId, itemView);
            }
            catch (Exception e)
            {
                // ThrowBrametraException always throws, so translation below never sees a null
                // result from a failed search.
                ThrowBrametraException(e);
            }

            return Translater.TranslateFindItemsResults(this, results);
        }

        /// <summary>
        /// Builds the folder id against the currently selected mailbox before searching.
        /// </summary>
        internal override BrametraFindItemsResults<BrametraItem> FindItems(BrametraWellKnownFolderName parentFolderName, BrametraSimpleSearchFilter simpleSearchFilter, BrametraItemView view)
        {
            return FindItems(new EwsFolderId(this, parentFolderName, selectedMailbox_), simpleSearchFilter, view);
        }

        /// <summary>
        /// Creates a folder under the parent. Task folders are created as TasksFolder and returned
        /// without being recorded in the maps. Other folders are saved with the given class and, if
        /// they have a well-known name not yet known, are added to all three maps.
        /// </summary>
        public override BrametraFolder CreateFolder(string displayName, string folderClass, BrametraWellKnownFolderName? wellKnownFolderName, BrametraFolderId parentFolderId)
        {

            // Task folders return early, so a well-known name passed with them is never recorded.
            if (folderClass == "IPF.Task")
            {
                TasksFolder folder = new TasksFolder(ewsClient_.ExchangeService);
                folder.DisplayName = displayName;
                folder.Save(TranslateFolderId(parentFolderId));
                return new EwsFolder(this, folder);
            }

            Folder f = new Folder(ewsClient_.ExchangeService);
            f.DisplayName = displayName;
            f.FolderClass = folderClass;
            f.Save(TranslateFolderId(parentFolderId));

            // The check skips names that are already known, so Add cannot throw for a repeated
            // name; the new unique id itself is assumed to be new.
            if (wellKnownFolderName != null && !wellknownNameToUniqueId.ContainsKey(wellKnownFolderName.Value))
            {
                wellknownNameToUniqueId.Add(wellKnownFolderName.Value, f.Id.UniqueId);
                uniqueIdToWellknownName.Add(f.Id.UniqueId, wellKnownFolderName.Value);
                wellknownNameToDisplayName.Add(wellKnownFolderName.Value, displayName);
            }

            return new EwsFolder(this, f);
        }

        /// <summary>
        /// Only the historical-items folder can be created by well-known name; it is made as a
        /// mail-class folder under the parent. Every other name returns null.
        /// </summary>
        internal override BrametraFolder CreateFolder(BrametraWellKnownFolderName wellknownFolderName, BrametraFolderId parentFolderId)
        {
            if (wellknownFolderName == BrametraWellKnownFolderName.HistoricalItems)
            {
                Folder f = new Folder(ewsClient_.ExchangeService);
                f.DisplayName = EwsDataService.HistoricalItemsFolderName;
                f.FolderClass = "IPF.Note";
                f.Save(Translater.TranslateFolderId(parentFolderId));
                return new EwsFolder(this, f);
            }
            return null;
        }

        /// <summary>
        /// Binds full item data in bulk, one batch per item kind, so that each batch asks for the
        /// properties of its own schema. The results are grouped by kind in the order shown below,
        /// not in input order.
        /// </summary>
        public override List<BrametraItem> BindToItems(IEnumerable<BrametraItem> items, BrametraPropertySet propertySet)
        {
            List<BrametraItem> itemsList = new List<BrametraItem>();
            List<BrametraItem> tasksList = new List<BrametraItem>();
            List<BrametraItem> contactsList = new List<BrametraItem>();
            List<BrametraItem> contactGroupsList = new List<BrametraItem>();
            List<BrametraItem> emailMessageList = new List<BrametraItem>();
            List<BrametraItem> stickyNoteList = new List<BrametraItem>();
            List<BrametraItem> activitiesList = new List<BrametraItem>();
            List<BrametraItem> meetingResponsesList = new List<BrametraItem>();
            List<BrametraItem> meetingRequestsList = new List<BrametraItem>();
            List<BrametraItem> meetingCancellationsList = new List<BrametraItem>();
            List<BrametraItem> otherItemsList = new List<BrametraItem>();

            // The first matching test wins, so the meeting request, response and cancellation
            // tests placed before the email test decide which schema such items get.
            foreach (BrametraItem item in items)
            {
                if (item is IBrametraAppointment)
                {
                    itemsList.Add(item);
                    continue;
                }
                if (item is IBrametraTask)
                {
                    tasksList.Add(item);
                    continue;
                }
                if (item is IBrametraContact)
                {
                    contactsList.Add(item);
                    continue;
                }
                if (item is IBrametraContactGroup)
                {
                    contactGroupsList.Add(item);
                    continue;
                }
                if (item is IBrametraStickyNote)
                {
                    stickyNoteList.Add(item);
                    continue;
                }
                if (item is IBrametraActivity)
                {
                    activitiesList.Add(item);
                    continue;
                }
                if (item is IBrametraMeetingResponse)
                {
                    meetingResponsesList.Add(item);
                    continue;
                }
                if (item is IBrametraMeetingRequest)
                {
                    meetingRequestsList.Add(item);
                    continue;
                }
                if (item is IBrametraMeetingCancellation)
                {
                    meetingCancellationsList.Add(item);
                    continue;
                }
                if (item is IBrametraEmailMessage)
                {
                    emailMessageList.Add(item);
                    continue;
                }
                otherItemsList.Add(item);
            }

            // The output is grouped by kind: given inputs [email, appointment], the appointment
            // comes back first.
            List<BrametraItem> result = new List<BrametraItem>();
            result.AddRange(BindToItems(itemsList, propertySet, BrametraAppointmentSchema.Instance));
            result.AddRange(BindToItems(tasksList, propertySet, BrametraTaskSchema.Instance));
            result.AddRange(BindToItems(contactsList, propertySet, BrametraContactSchema.Instance));
            result.AddRange(BindToItems(contactGroupsList, propertySet, BrametraContactGroupSchema.Instance));
            result.AddRange(BindToItems(stickyNoteList, propertySet, BrametraStickyNoteSchema.Instance));
            result.AddRange(BindToItems(activitiesList, propertySet, BrametraActivitySchema.Instance));
            result.AddRange(BindToItems(meetingResponsesList, propertySet, BrametraMeetingResponseSchema.Instance));
            result.AddRange(BindToItems(meetingRequestsList, propertySet, BrametraMeetingRequestSchema.Instance));
            result.AddRange(BindToItems(meetingCancellationsList, propertySet, BrametraMeetingCancellationSchema.Instance));
            result.AddRange(BindToItems(emailMessageList, propertySet, BrametraEmailMessageSchema.Instance));
            result.AddRange(BindToItems(otherItemsList, propertySet, BrametraItemSchema.Instance));
            return result;
        }

        /// <summary>
        /// Empty groups return at once without touching the queues or starting threads.
        /// </summary>
        private List<BrametraItem> BindToItems(List<BrametraItem> items, BrametraPropertySet propertySet, BrametraItemSchema schema)
        {
            if (items.Count == 0)
            {
                return new List<BrametraItem>();
            }
            return BindToItems(GetItemsIdsFor(items), propertySet, schema);
        }

        /// <summary>
        /// Downloads items through the worker threads. The ids are split into batches, the batches
        /// are queued, and the method polls the response queue until one reply per id has arrived.
        /// An empty poll checks thread health, forwards progress text and waits one second.
        /// </summary>
        private List<BrametraItem> BindToItems(IEnumerable<BrametraItemId> itemIds, BrametraPropertySet propertySet, BrametraItemSchema schema, bool sendFeedback = true)
        {
            // Leftovers from an earlier run are dropped so that their replies are not counted
            // against this run's ids.
            downloadRequestQueue_.Clear();
            downloadResponseQueue_.Clear();
            // Threads are started on the first bulk read and reused afterwards until Close stops
            // them.
            if (fetchingThreads_.Count == 0)
            {
                RunDownloadThreads();
            }
            BrametraPropertySet newPs = new BrametraPropertySet(propertySet);
            newPs.BasePropertySet = propertySet.BasePropertySet; // Do not remove this line, newPs.BasePropertySet will be overriden by newPs.Add
            newPs.Add(BrametraItemSchema.UniqueId);
            newPs.Add(BrametraItemSchema.SearchKey);
            newPs.Add(BrametraItemSchema.ChangeKey);
            // For first-class requests the schema's own properties are added on the Brametra side
            // before translation.
            if (newPs.BasePropertySet == BrametraBasePropertySet.FirstClassProperties)
            {
                newPs.AddRange(schema);
            }
            PropertySet tmpPs = Translater.TranslatePropertySet(newPs);

            // First-class sets are replaced by an explicit id-only set with the extended
            // properties added, so the body and MAPI properties listed in
            // AddFirstClassPropertiesToPropertySet are fetched with the item.
            if (tmpPs.BasePropertySet == BasePropertySet.FirstClassProperties)
            {
                AddFirstClassPropertiesToPropertySet(schema, tmpPs);
                tmpPs.BasePropertySet = BasePropertySet.IdOnly;
            }

            // SplitToRequestList divides by the number of threads, so the threads must already
            // exist at this point.
            List<EwsDownloadRequest> requests = SplitToRequestList(itemIds, tmpPs);
            foreach (EwsDownloadRequest request in requests)
            {
                downloadRequestQueue_.Put(request);
            }
            List<BrametraItem> items = new List<BrametraItem>();
            // The loop ends only when one reply has arrived for each id, failed ones included. If
            // the counts differ, the loop keeps polling, and CheckIfAllThreadsFinished is what
            // ends it with an exception.
            int numberOfItemsToDownload = itemIds.Count();
            while (numberOfItemsToDownload > 0)
            {
                // Get returns null when the queue is empty; that case goes to the health check in
                // the else branch.
                EwsDownloadResponse response = downloadResponseQueue_.Get();
                if (response != null)
                {
                    foreach (EwsDownloadItemResponse itemResponse in response.ItemResponses)
                    {
                        --numberOfItemsToDownload;
                        if (itemResponse.Item == null)
                        {
                            string errorMessage = itemResponse.ErrorMessage;
                            if (string.IsNullOrEmpty(errorMessage))
                            {
                                errorMessage =
                                    (itemResponse.ItemId != null) ?
                                        "Cannot read an item: " + itemResponse.ItemId.ToString() :
                                        "Cannot read an item.";
                            }
                            // Items that are not found are skipped silently. Other failures with
                            // an error code are reported and may throw when reading errors are not
                            // skipped.
                            if (itemResponse.ErrorCode != null && itemResponse.ErrorCode != ServiceError.ErrorItemNotFound)
                            {
                                _ReportFailedItem(errorMessage, null);
                            }
                        }
                        else
                        {
                            items.Add(Translater.TranslateItem(this, itemResponse.Item));
                            // The raw service item is dropped once it has been translated, so the
                            // response does not keep it alive.
                            itemResponse.Item = null;
                            if (sendFeedback)
                            {
                                if (OnItemsDownloaded != null)
                                {
                                    OnItemsDownloaded(1);
                                }
                            }
                        }

                    }
                    // A collection is forced after each response batch to release the item data
                    // that was just translated.
                    GC.Collect();
                }
                else
                {
                    // Throws when every worker has died and none is due for a restart, so the wait
                    // cannot go on forever.
                    CheckIfAllThreadsFinished();
                    if (sendFeedback)
                    {
                        SendThreadStates();
                    }
                    System.Threading.Thread.Sleep(1000);
                }
            }

            return items;
        }

        /// <summary>
        /// Called while the response queue is empty. If no worker is alive or restartable, it
        /// throws a connection exception when any worker stopped for a reason other than server
        /// busy, and a server-busy exception only when all of them stopped on busy errors.
        /// </summary>
        private void CheckIfAllThreadsFinished()
        {
            bool allThreadsFinished = AllThreadsFinished();
            if (allThreadsFinished)
            {

                foreach (EwsWorkerThread t in fetchingThreads_)
                {
                    if (!t.IsServerBusyExceptionHappened)
                    {
                        throw new BrametraConnectionException();
                    }
                }
                throw new BrametraServerBusyException();

            }

        }

        /// <summary>
        /// Raises the reading-failed and saving-failed events for an item, then either logs the
        /// message as a warning when reading errors may be skipped or throws a
        /// BrametraReadingException.
        /// </summary>
        private void _ReportFailedItem(string errorMessage, BrametraItem failedItem, string message = "")
        {
            if (OnReadingItemFailed != null)
            {
                OnReadingItemFailed(new BrametraReadingException(errorMessage), failedItem, message);
            }
            if (OnSavingItemFailed != null)
            {
                OnSavingItemFailed(new BrametraSavingException(errorMessage), failedItem, "Cannot save an item");
            }
            // The events fire before this check, so listeners are told about the failure even when
            // the method then throws.
            if (Config.SkipOverReadingErrors)
            {
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    Logger.LogWarning(errorMessage);
                }
            }
            else
            {
                throw new BrametraReadingException(errorMessage);
            }
        }

        /// <summary>
        /// A thread counts as unfinished while it is alive. A dead thread is started again once
        /// WorkerThreadRestartTimeInMinutes have passed since its FinishTime and also counts as
        /// unfinished; only dead threads still waiting for their restart time count as finished.
        /// </summary>
        private bool AllThreadsFinished()
        {
            bool allThreadsFinished = true;
            foreach (EwsWorkerThread thread in fetchingThreads_)
            {
                if (thread.IsAlive)
                {
                    allThreadsFinished = false;
                }
                else
                {
                    // FinishTime is read with .Value, so a thread that is not alive is expected to
                    // have recorded its finish time.
                    if ((thread.FinishTime.Value.AddMinutes(ewsConfig_.WorkerThreadRestartTimeInMinutes) < DateTime.Now))
                    {
                        thread.Start();
                        allThreadsFinished = false;
                    }
                }
            }
            return allThreadsFinished;
        }

        /// <summary>
        /// Turns the flag set by Stop into a BrametraStopException.
        /// </summary>
        private void CheckStopFlag()
        {
            if (stop_)
            {
                throw new BrametraStopException();
            }
        }

        /// <summary>
        /// Empties the state queue, forwarding each message until Get returns null.
        /// </summary>
        private void SendThreadStates()
        {
            string state = null;
            while (true)
            {
                state = threadStateQueue_.Get();
                if (state == null) { break; }
                OnSendProgressMessage(state);
            }
        }

        /// <summary>
        /// Groups item ids into download requests of at most ItemsPerRequest ids, made smaller so
        /// that the work spreads across the threads. With 100 ids, 4 threads and 50 per request,
        /// the size is min(50, 25) = 25, giving four requests.
        /// </summary>
        private List<EwsDownloadRequest> SplitToRequestList(IEnumerable<BrametraItemId> itemIds, PropertySet propertySet)
        {
            List<EwsDownloadRequest> requests = new List<EwsDownloadRequest>();
            List<ItemId> pendingItemIds = new List<ItemId>();
            // When there are fewer ids than threads, integer division gives 0, the >= test below
            // is met after every id, and each id becomes its own request.
            int batchSize = Math.Min(ewsConfig_.ItemsPerRequest, itemIds.ToList().Count / fetchingThreads_.Count);
            foreach (var itemId in itemIds)
            {
                pendingItemIds.Add(Translater.TranslateItemId(itemId));
                if (pendingItemIds.Count >= batchSize)
                {
                    requests.Add(new EwsDownloadRequest(pendingItemIds, propertySet));
                    pendingItemIds = new List<ItemId>();
                }
            }
            // The remainder becomes a final, shorter request.
            if (pendingItemIds.Count > 0)
            {
                requests.Add(new EwsDownloadRequest(pendingItemIds, propertySet));
            }
            return requests;
        }

        /// <summary>
        /// Finds which properties of an item cannot be read by binding each property on its own,
        /// gathers what did load in a property bag, and passes the bag and the per-property errors
        /// to OnReadingItemPropertiesFailed. Any failure in this check is swallowed.
        /// </summary>
        internal void FindAndLogReadingIssue(ItemId itemId, PropertySet ps)
        {
            Dictionary<BrametraPropertyDefinitionBase, string> issues = new Dictionary<BrametraPropertyDefinitionBase, string>();
            try
            {
                BrametraPropertyBag pb = new BrametraPropertyBag();

                // One server call per property, so a single bad property cannot hide the ones that
                // load.
                foreach (PropertyDefinitionBase prop in ps)
                {
                    RequestPropertyAndAddItToPropertyBag(itemId, prop, pb, issues);
                }
                if (OnReadingItemPropertiesFailed != null)
                {
                    OnReadingItemPropertiesFailed(pb, issues);
                }
            }
            catch { } //ignore!
        }

        /// <summary>
        /// Binds a single property of one item. A successful value is copied into the bag; an error
        /// reply or exception is recorded against the translated property definition.
        /// </summary>
        private void RequestPropertyAndAddItToPropertyBag(ItemId itemId, PropertyDefinitionBase prop, BrametraPropertyBag pb, Dictionary<BrametraPropertyDefinitionBase, string> issues)
        {
            PropertySet modifiedPropetySet = new PropertySet();
            modifiedPropetySet.Clear();
            modifiedPropetySet.Add(prop);

            try
            {
                ServiceResponseCollection<GetItemResponse> responses = ewsClient_.BindToItems(new ItemId[] { itemId }, modifiedPropetySet);

                // One id was requested, so only a single reply is handled.
                if (responses.Count == 1) // count is always 1
                {
                    if (responses[0].Item != null)
                    {
                        Translater.TranslateItem(this, responses[0].Item).CopyAllPropertiesTo(pb);
                    }
                    else
                    {
                        issues.Add(TranslatePropertyDefinitionBase(prop), responses[0].ErrorMessage);
                    }
                }
            }
            catch (Exception e)
            {
                issues.Add(TranslatePropertyDefinitionBase(prop), e.ToString());
            }
        }

        /// <summary>
        /// Maps a service property definition back to its Brametra form; ordinary and extended
        /// definitions are handled and any other kind throws.
        /// </summary>
        private BrametraPropertyDefinitionBase TranslatePropertyDefinitionBase(PropertyDefinitionBase prop)
        {
            var pd = prop as PropertyDefinition;
            if (pd != null)
            {
                return Translater.TranslatePropertyDefinition(pd);
            }
            var epd = prop as ExtendedPropertyDefinition;
            if (epd != null)
            {
                return Translater.TranslateExtendedPropertyDefinition(epd);
            }
            throw new NotImplementedException("TranslatePropertyDefinitionBase");
        }

        /// <summary>
        /// Adds extended MAPI properties to a set whose base was switched to id-only. Received-by
        /// and representing fields are added for messages, time zone and recurrence blobs for
        /// appointments, one-off members for contact groups and the recurrence blob for tasks; the
        /// body properties are added for every schema.
        /// </summary>
        internal void AddFirstClassPropertiesToPropertySet(BrametraItemSchema schema, PropertySet ps)
        {
            List<PropertyDefinitionBase> list = new List<PropertyDefinitionBase>();
            if (schema is BrametraEmailMessageSchema)
            {
                list.Add(new ExtendedPropertyDefinition(ItemProperty.PidTagReceivedByEmailAddress.Tag(), MapiPropertyType.String));
                list.Add(new ExtendedPropertyDefinition(ItemProperty.PidTagReceivedBySmtpAddress.Tag(), MapiPropertyType.String));
                list.Add(new ExtendedPropertyDefinition(ItemProperty.PidTagReceivedByName.Tag(), MapiPropertyType.String));
                list.Add(new ExtendedPropertyDefinition(ItemProperty.PidTagReceivedByAddressType.Tag(), MapiPropertyType.String));
                list.Add(new ExtendedPropertyDefinition(ItemProperty.PidTagReceivedRepresentingEmailAddress.Tag(), MapiPropertyType.String));
                list.Add(new ExtendedPropertyDefinition(ItemProperty.PidTagReceivedRepresentingSmtpAddress.Tag(), MapiPropertyType.String));
                list.Add(new ExtendedPropertyDefinition(ItemProperty.PidTagReceivedRepresentingName.Tag(), MapiPropertyType.String));
                list.Add(new ExtendedPropertyDefinition(ItemProperty.PidTagReceivedRepresentingAddressType.Tag(), MapiPropertyType.String));
            }
            // Appointments also need their raw time zone and recurrence data so that times can be
            // rebuilt on restore.
            if (schema is BrametraAppointmentSchema) // fixing the timestamps
            {
                list.Add(new ExtendedPropertyDefinition(PropertySets.PSETID_Appointment, ItemProperty.PidLidTimeZoneStruct.Tag(), MapiPropertyType.Binary));
                list.Add(new ExtendedPropertyDefinition(PropertySets.PSETID_Appointment, ItemProperty.PidLidAppointmentRecur.Tag(), MapiPropertyType.Binary));

            }
            if (schema is BrametraContactGroupSchema)
            {
                list.Add(new ExtendedPropertyDefinition(PropertySets.PSETID_Address, ItemProperty.PidLidDistributionListOneOffMembers.Tag(), MapiPropertyType.BinaryArray));
            }
            if (schema is BrametraTaskSchema)
            {
                list.Add(new ExtendedPropertyDefinition(PropertySets.PSETID_Task, ItemProperty.PidLidTaskRecurrence.Tag(), MapiPropertyType.Binary));
            }
            // The native body, plain, RTF and HTML bodies, the code page and the RTF sync flag are
            // requested for every schema so the body can be reproduced exactly.
            list.Add(new ExtendedPropertyDefinition(ItemProperty.PidTagNativeBody.Tag(), MapiPropertyType.Integer));
            list.Add(new ExtendedPropertyDefinition(ItemProperty.PidTagBody.Tag(), MapiPropertyType.String));
            list.Add(new ExtendedPropertyDefinition(ItemProperty.PidTagRtfInSync.Tag(), MapiPropertyType.Boolean));
            list.Add(new ExtendedPropertyDefinition(ItemProperty.PidTagInternetCodepage.Tag(), MapiPropertyType.Integer));
            list.Add(new ExtendedPropertyDefinition(ItemProperty.PidTagHtml.Tag(), MapiPropertyType.Binary));
            list.Add(new ExtendedPropertyDefinition(ItemProperty.PidTagRtfCompressed.Tag(), MapiPropertyType.Binary));
            if (list.Count != 0)
            {
                ps.AddRange(list);
            }
        }

        /// <summary>
        /// Copies items into a folder. Items that fit the target folder and have no attachments are
        /// created in one batch. Items whose class does not match their default folder, items with
        /// attachments, and failed batch members are copied one at a time through their own Copy.
        /// </summary>
        public override void CopyItems(IEnumerable<BrametraItem> items, BrametraFolderId destFolderId)
        {
            BrametraWellKnownFolderName? destFolder = destFolderId.WellknownFolderName;
            List<Item> ewsItems = new List<Item>();
            List<BrametraItem> problemItems = new List<BrametraItem>();
            Dictionary<Item, BrametraItem> ewsToBrametraItemMap = new Dictionary<Item, BrametraItem>();

            foreach (BrametraItem item in items)
            {
                EwsItemToItemConverter ewsItemToItemConverter;
                // Contacts, distribution lists, appointments and tasks may only be batch-created
                // in their default folder; anywhere else they are copied one at a time.
                if (((item.ItemClass == "IPM.Contact" || item.ItemClass == "IPM.DistList") && destFolder != BrametraWellKnownFolderName.Contacts)
                    || (item.ItemClass == "IPM.Appointment" && destFolder != BrametraWellKnownFolderName.Calendar)
                    || (item.ItemClass == "IPM.Task" && destFolder != BrametraWellKnownFolderName.Tasks))
                {
                    problemItems.Add(item);
                }
                else if (ewsClient_.RequestedServerVersion == ExchangeVersion.Exchange2007_SP1 && item is IBrametraContactGroup) // Exchange 2007 and below doesn't support Contact Group items. Convert it to Contact item
                {
                    // On Exchange 2007 SP1 a contact group is created as a converted item, with
                    // its subject written into the display name, file-under and list name
                    // properties.
                    ewsItemToItemConverter = new EwsItemToItemConverter(ewsClient_.ExchangeService);
                    var ewsItem = ewsItemToItemConverter.Convert(item);
                    var displayName = item.Subject;
                    ewsItem.Subject = displayName;
                    ewsItem.SetExtendedProperty(new ExtendedPropertyDefinition(ItemProperty.PidTagDisplayName.Tag(), MapiPropertyType.String), displayName);
                    ewsItem.SetExtendedProperty(new ExtendedPropertyDefinition(PropertySets.PSETID_Address, ItemProperty.PidLidFileUnder.Tag(), MapiPropertyType.String), displayName);
                    ewsItem.SetExtendedProperty(new ExtendedPropertyDefinition(PropertySets.PSETID_Address, ItemProperty.PidLidDistributionListName.Tag(), MapiPropertyType.String), displayName);
                    ewsItems.Add(ewsItem);
                    ewsToBrametraItemMap[ewsItem] = item;
                }
                else if (item.Attachments.Count > 0)
                {
                    // Items with attachments are left to the item's own Copy, which handles the
                    // attachments.
                    problemItems.Add(item);
                }
                else
                {
                    ewsItemToItemConverter = new EwsItemToItemConverter(ewsClient_.ExchangeService);
                    var ewsItem = ewsItemToItemConverter.Convert(item);
                    ewsItems.Add(ewsItem);
                    ewsToBrametraItemMap[ewsItem] = item;
                }
            }
            // The map from created service item back to source item lets a failed reply be matched
            // to the item it came from.
            if (ewsItems.Count > 0)
            {
                try
                {
                    ServiceResponseCollection<ServiceResponse> responses = ewsClient_.CreateItems(ewsItems, TranslateFolderId(destFolderId),
                        MessageDisposition.SaveOnly, SendInvitationsMode.SendToNone);
                    // Replies are read by position, so the i-th reply belongs to ewsItems[i].
                    for (int i = 0; i < responses.Count; ++i)
                    {
                        if (responses[i].Result == ServiceResult.Success)
                        {
                            // A success sets the consecutive-failure count that SaveItem uses back
                            // to zero.
                            uploadFailuresCounter_ = 0;
                            if (pi_ != null)
                            {
                                ++pi_.DataDownloaded["items"];
                            }

                            if (OnItemSaved != null)
                            {
                                OnItemSaved(ewsItems[i].Size);
                            }
                        }
                        else
                        {
                            BrametraItem problemItem;
                            if (ewsToBrametraItemMap.TryGetValue(ewsItems[i], out problemItem))
                            {
                                problemItems.Add(problemItem);
                            }
                        }
                    }
                }
                catch (Exception e)//exchange 2013
                {
                    // When the whole batch call fails, every item in it is copied one by one
                    // below.
                    Logger.LogWarning(string.Format("Cannot create items: {0}\nWill try to create items one by one.", e.Message));
                    foreach (Item ewsItem in ewsItems)
                    {
                        BrametraItem problemItem;
                        if (ewsToBrametraItemMap.TryGetValue(ewsItem, out problemItem))
                        {
                            problemItems.Add(problemItem);
                        }
                    }
                }
            }

            // Single copies report size through OnItemSaved. A connection failure always stops the
            // whole copy; other failures are reported and skipped only when saving errors may be
            // skipped, and otherwise rethrown.
            if (problemItems.Count > 0)
            {
                foreach (BrametraItem brametraItem in problemItems)
                {
                    try
                    {
                        brametraItem.Copy(destFolderId);
                        if (OnItemSaved != null)
                        {
                            OnItemSaved(brametraItem.Size);
                        }
                    }
                    catch (BrametraConnectionException)
                    {
                        throw;
                    }
                    catch (Exception e)
                    {
                        if (Config.SkipOverSavingErrors)
                        {
                            if (OnSavingItemFailed != null)
                            {
                                OnSavingItemFailed(e, brametraItem, "Cannot save an item");
                            }
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes all given items in one call, sending no cancellations and affecting all task
        /// occurrences.
        /// </summary>
        public override void DeleteItems(IEnumerable<BrametraItemId> itemIds, BrametraDeleteMode deleteMode)
        {
            ewsClient_.DeleteItems(TranslateItemsIds(itemIds), Translater.TranslateDeleteMode(deleteMode), SendCancellationsMode.SendToNone, AffectedTaskOccurrence.AllOccurrences);
        }

        /// <summary>
        /// Translates each id into a new list.
        /// </summary>
        private IEnumerable<ItemId> TranslateItemsIds(IEnumerable<BrametraItemId> itemIds)
        {
            List<ItemId> actualItemIds = new List<ItemId>();
            foreach (var itemId in itemIds)
            {
                actualItemIds.Add(Translater.TranslateItemId(itemId));
            }
            return actualItemIds;
        }

        /// <summary>
        /// Loads attachment content on the calling thread and not through the workers. Each id gets
        /// at most three attempts in total.
        /// </summary>
        internal override void LoadAttachments(IEnumerable<BrametraAttachment> attachments)
        {
            Dictionary<String, BrametraAttachment> allAttachmentsMap = new Dictionary<string, BrametraAttachment>();
            var ids = ListAttachmentIds(attachments, allAttachmentsMap);
            if (ids.Count > 0)
            {
                // ListAttachmentIds fills the id-to-attachment map that replies are matched
                // against.
                LoadAttachments(allAttachmentsMap, ids, 3);
            }
        }

        /// <summary>
        /// Loads the given attachments on the calling thread. Ids that fail with a transient or
        /// throttling error are tried again, at most attempts times in all; other failures are
        /// logged and leave the attachment as it was.
        /// </summary>
        private void LoadAttachments(Dictionary<string, BrametraAttachment> attachmentsMap, List<string> ids, int attempts)
        {
            // Loads one batch of attachments and applies each successful reply. Ids that fail with
            // a busy or listed transient error are retried in a smaller batch with one attempt
            // fewer. Other failures are logged and leave the attachment unchanged.
            List<string> idsToRetry = new List<string>();
            ServiceResponseCollection<GetAttachmentResponse> responses = null;
            try
            {
                responses = ewsClient_.GetAttachments(ids.ToArray(), null, null);
            }
            catch (BrametraServerBusyException)
            {
                // With attempts at 1, a busy error for the whole call is rethrown; otherwise the
                // whole batch is tried again with one attempt fewer.
                if (attempts <= 1)
                {
                    throw;
                }

                LoadAttachments(attachmentsMap, ids, attempts - 1);
                return;
            }

            // Replies are matched to ids by position, so ids[i] names the attachment in
            // responses[i].
            for (int i = 0; i < responses.Count; i++)
            {
                GetAttachmentResponse attachmentResponse = responses[i];
                if (attachmentResponse.Result == ServiceResult.Success)
                {
                    UpdateAttachment(attachmentsMap, new EwsDownloadAttachmentResponse(ids[i], attachmentResponse.Attachment,
                        attachmentResponse.ErrorMessage, attachmentResponse.ErrorCode));
                }
                else if (attempts > 1 && (attachmentResponse.ErrorCode == ServiceError.ErrorServerBusy
                    || (int)attachmentResponse.ErrorCode == 0x106 || (int)attachmentResponse.ErrorCode == 0x107
                    || (int)attachmentResponse.ErrorCode == 0x1BE || (int)attachmentResponse.ErrorCode == 0x135))
                {
                    // Only the ids that failed with a retryable code go into the next round, and
                    // only while more than one attempt is left.
                    idsToRetry.Add(ids[i]);
                }
                else
                {
                    Logger.LogWarning(string.Format("Cannot load the attachment {0}: {1} - {2}", ids[i],
                        attachmentResponse.ErrorCode, attachmentResponse.ErrorMessage));
                }
            }

            if (idsToRetry.Count > 0)
            {
                LoadAttachments(attachmentsMap, idsToRetry, attempts - 1);
            }
        }

        /// <summary>
        /// Copies a downloaded attachment onto the matching Brametra attachment. An unknown id is
        /// accepted only when the map holds a single attachment and either the content id or the
        /// name agrees. Errors are logged rather than thrown.
        /// </summary>
        private void UpdateAttachment(Dictionary<string, BrametraAttachment> attachmentsMap, EwsDownloadAttachmentResponse response)
        {
            try
            {
                BrametraAttachment attachment = null;
                if (!attachmentsMap.TryGetValue(response.AttachmentId, out attachment))
                {
                    // Exactly one candidate means the reply is taken to be for that attachment
                    // even when the id does not match.
                    if (attachmentsMap.Count == 1)
                    {
                        // If there is only on attachment to retrieve in the request, we can assume the response is for that attachment,
                        // this avoids errors which show as unexpected errors in the response errors collection (such as 'Mailbox is in offline mode')
                        
                        attachment = attachmentsMap.First().Value;
                        // Both content id and name have to differ before the reply is rejected;
                        // one match is enough to accept it.
                        if (response.Attachment.ContentId != attachment.ContentId && response.Attachment.Name != attachment.Name)
                        {
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }
                }

                // A file reply updates a file attachment and an item reply an item attachment; any
                // other kind is left alone.
                EwsFileAttachment fileAttachment = attachment as EwsFileAttachment;
                if (fileAttachment != null)
                {
                    fileAttachment.UpdateFrom((FileAttachment)response.Attachment);
                }
                else
                {
                    EwsItemAttachment itemAttachment = attachment as EwsItemAttachment;
                    if (itemAttachment != null)
                    {
                        itemAttachment.UpdateFrom((ItemAttachment)response.Attachment);
                    }
                    else
                    {
                        // Nothing can be here.
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogWarning(string.Format("Cannot update attachment: {0}", e.ToString()));
            }
        }

        /// <summary>
        /// Replaces a file attachment's content with text, used to store an error notice in place
        /// of an attachment that could not be downloaded. Unknown ids are logged at debug level,
        /// and failures are logged as warnings.
        /// </summary>
        private void UpdateAttachmentContent(Dictionary<string, BrametraAttachment> attachmentsMap, EwsDownloadAttachmentResponse response, string content)
        {
            try
            {
                BrametraAttachment attachment = null;
                if (!attachmentsMap.TryGetValue(response.AttachmentId, out attachment))
                {
                    Logger.LogDebug("Cannot find the attachment with AttachmentId: " + response.AttachmentId);
                    return;
                }

                EwsFileAttachment fileAttachment = attachment as EwsFileAttachment;
                if (fileAttachment != null)
                {
                    fileAttachment.UpdateContent(content);
                }
                else
                {
                    // Nothing can be here.
                }
            }
            catch (Exception e)
            {
                Logger.LogWarning(string.Format("Cannot update attachment content: {0}", e.ToString()));
            }
        }

        /// <summary>
        /// Loads attachments for the items, then loads modified occurrences of recurring
        /// appointments as item attachments. Items in failedItems are left out of the second step.
        /// </summary>
        internal override void LoadAttachments(List<BrametraItem> items, HashSet<BrametraItem> failedItems)
        {
            Dictionary<String, BrametraAttachment> allAttachmentsMap = new Dictionary<string, BrametraAttachment>();
            _LoadAttachments(items, failedItems, allAttachmentsMap);
            // Load Modified Occurrences
            // Accessing item.Attachments will cause Attachments collection to be populated from
            //   the Exchange OM if it hasn't been previously. This will result in additional
            //   fetching for those items. That will result in additional EWS calls.
            List<BrametraItem> filteredItems = new List<BrametraItem>();
            // Only recurring masters that have not already failed are used, so occurrences are
            // never fetched for items whose attachments failed.
            filteredItems.AddRange(items.Where(i => i is EwsAppointment && ((EwsAppointment)i).AppointmentType == BrametraAppointmentType.RecurringMaster && !failedItems.Contains(i)));
            Dictionary<String, BrametraItem> allAppointmentModifiedOccurrencesMap = new Dictionary<string, BrametraItem>();
            this._LoadAppointmentExceptions(filteredItems, failedItems, allAppointmentModifiedOccurrencesMap);
        }

        /// <summary>
        /// For each recurring master with modified occurrences, binds the occurrences in bulk and
        /// attaches each one to the master as an item attachment carrying its start, end and
        /// original start. A failed bind marks the master as failed and moves on.
        /// </summary>
        private void _LoadAppointmentExceptions(List<BrametraItem> appointments, HashSet<BrametraItem> failedItems, Dictionary<string, BrametraItem> allAppointmentModifiedOccurrencesMap)
        {
            downloadRequestQueue_.Clear();
            downloadResponseQueue_.Clear();

            BrametraPropertySet propertySet = new BrametraPropertySet(BrametraBasePropertySet.FirstClassProperties);
            foreach (BrametraItem item in appointments)
            {
                EwsAppointment appointment = (EwsAppointment)item;
                // Masters without modified occurrences need no server call.
                if (appointment.ModifiedOccurrences.Count > 0)
                {
                    this.Logger.LogDebug(String.Format("Found {0} modified occurrences for item #{1}.", appointment.ModifiedOccurrences.Count, appointment.UniqueId));
                    try
                    {
                        // ToDictionary throws on a repeated occurrence id; the catch below turns
                        // that into a failed master.
                        Dictionary<BrametraItemId, BrametraOccurrenceInfo> ids = appointment.ModifiedOccurrences.ToDictionary(o => o.ItemId, o => o);
                        foreach (BrametraItem occurrenceItem in BindToItems(ids.Keys.ToList(), propertySet, BrametraAppointmentSchema.Instance))
                        {
                            // Each occurrence becomes an item attachment on its master.
                            var attachment = new EwsItemAttachment(appointment)
                            {
                                Name = "Untitled",
                                AttachmentFlags = 2,
                                Item = occurrenceItem
                            };

                            if (occurrenceItem.LastModifiedTime != null)
                            {
                                attachment.LastModifiedTime = occurrenceItem.LastModifiedTime.Value;
                            }

                            // The exception times are copied only when the returned occurrence's
                            // id matches one that was requested.
                            if (ids.ContainsKey(occurrenceItem.Id))
                            {
                                attachment.ExceptionStartTime = ids[occurrenceItem.Id].Start;
                                attachment.ExceptionEndTime = ids[occurrenceItem.Id].End;
                                attachment.ExceptionReplaceTime = ids[occurrenceItem.Id].OriginalStart;
                            }

                            appointment.Attachments.AddAttachment(attachment);
                        }
                    }
                    catch (Exception e)
                    {
                        this.Logger.LogWarning("Cannot download modified occurrence(s): " + e.Message);
                        failedItems.Add(appointment);
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Queues attachment download requests for every item that has attachments, then polls the
        /// responses until each attachment has been answered. Successes are applied, failures are
        /// reported, and then the method recurses into embedded items. allItemAttachmentsMap is
        /// shared across all levels of the recursion so that a failure can be traced to the
        /// top-level item.
        /// </summary>
        internal void _LoadAttachments(List<BrametraItem> items, HashSet<BrametraItem> failedItems, Dictionary<String, BrametraAttachment> allItemAttachmentsMap)
        {
            downloadRequestQueue_.Clear();
            downloadResponseQueue_.Clear();

            // This map covers only this level of the recursion and sets the number of replies to
            // wait for.
            Dictionary<String, BrametraAttachment> allAttachmentsMap = new Dictionary<string, BrametraAttachment>();
            foreach (BrametraItem item in items)
            {
                if (item.Attachments.Count > 0)
                {
                    Logger.LogDebug(string.Format("Found {0} attachments for item #{1}.", item.Attachments.Count, item.UniqueId));
                    // Each attachment id is added to both maps with Add, so an id seen twice in
                    // one run throws.
                    List<EwsDownloadRequest> requests = GenerateAttachmentRequests(item.Attachments, allAttachmentsMap, allItemAttachmentsMap);

                    foreach (EwsDownloadRequest request in requests)
                    {
                        downloadRequestQueue_.Put(request);
                    }
                }
            }
            EwsDownloadResponse response;
            // The loop waits for one reply per attachment queued at this level.
            int totalRecords = allAttachmentsMap.Count;
            while (totalRecords > 0)
            {
                response = downloadResponseQueue_.Get();
                if (response != null)
                {
                    foreach (EwsDownloadAttachmentResponse attachmentResponse in response.AttachmentResponses)
                    {
                        --totalRecords;

                        // A null attachment means the download failed; ownerItem is the direct
                        // owner, and failedItem is the top-level item that contains it.
                        if (attachmentResponse.Attachment == null)
                        {
                            BrametraItem ownerItem = allAttachmentsMap[attachmentResponse.AttachmentId].Owner;
                            BrametraItem failedItem = _FindFailedItem(attachmentResponse.AttachmentId, allItemAttachmentsMap);

                            // Attachments that cannot be opened are replaced by a text notice
                            // holding the server's message, reported, counted as downloaded, and
                            // do not mark the item as failed.
                            if (attachmentResponse.ErrorCode == ServiceError.ErrorCannotOpenFileAttachment)
                            {
                                string msg = "The attachment '{0}' could not be downloaded because the email server returned an error message.\n" +
                                    "Details of the error message are below. This can be caused when an attachment is corrupted in the source mailbox,\n" +
                                    " or when it fails a server side virus or malware scan.\n\n";

                                string errorMessage = attachmentResponse.ErrorMessage;
                                if (string.IsNullOrEmpty(errorMessage))
                                {
                                    errorMessage = $"Server response: {attachmentResponse.ErrorCode}";
                                }
                                msg += errorMessage;
                                UpdateAttachmentContent(allAttachmentsMap, attachmentResponse, msg);
                                
                                _ReportFailedItem(errorMessage, failedItem != null ? failedItem : ownerItem, "An attachment could not be downloaded");

                                if (this.OnAttachmentsDownloaded != null)
                                {
                                    this.OnAttachmentsDownloaded(1);
                                }
                                continue;
                            }

                            // Other failures mark the top-level item as failed, except the
                            // invalid-argument error on meeting-request non-delivery reports.
                            if (!failedItems.Contains(failedItem))
                            {
                                // HACK: Exchange Server creates meeting request items without attachments. Hence skip this error in this case.
                                if (ownerItem.ItemClass == "REPORT.IPM.Schedule.Meeting.Request.NDR" && attachmentResponse.ErrorCode == ServiceError.ErrorInvalidArgument)
                                {
                                    //just continue and do nothing/allow the backup to proceed
                                }
                                else
                                {
                                    failedItems.Add(failedItem);
                                }
                            }

                            string errorMessage2 = attachmentResponse.ErrorMessage;
                            if (string.IsNullOrEmpty(errorMessage2))
                            {
                                errorMessage2 =
                                    (attachmentResponse.AttachmentId != null) ?
                                        "Cannot read an attachment: " + attachmentResponse.AttachmentId.ToString() :
                                        "Cannot read an attachment.";
                            }

                            // The debug message names both the direct owner and the top-level
                            // item, using FormatFailedItem for null-safe text.
                            errorMessage2 = errorMessage2 + " " + FormatFailedItem(ownerItem, "FailedItem");
                            errorMessage2 = errorMessage2 + " " + FormatFailedItem(failedItem, "RootFailedItem");

                            Logger.LogDebug(errorMessage2);
                            Logger.LogDebug($"Failed Item: {ownerItem.Id};");

                            // there is no need to report failing attachments as warning if that coresponding item errored out
                            //  various internal EWS erorrs (401,...) are caught as attachment download errors but they are valid errors
                            if (!_SkipReportFailedItem(attachmentResponse.ErrorCode, ownerItem.ItemClass))
                            {
                                // Apart from the same report-class case, each remaining failure is
                                // reported against the direct owner through _ReportFailedItem,
                                // which may throw when reading errors are not skipped.
                                errorMessage2 = $"The email attachment could not be downloaded. This is likely caused by a temporary server error. The next backup run will try again.";
                                if (attachmentResponse.ErrorCode != null)
                                {
                                    errorMessage2 += $" Error Code: {attachmentResponse.ErrorCode}";
                                }
                                Logger.LogDebug(errorMessage2);
                                _ReportFailedItem(errorMessage2, ownerItem);
                            }
                            

                        }
                        else
                        {
                            // Successful replies are applied to their attachments and counted as
                            // downloaded.
                            UpdateAttachment(allAttachmentsMap, attachmentResponse);
                            if (this.OnAttachmentsDownloaded != null)
                            {
                                this.OnAttachmentsDownloaded(1);
                            }
                        }

                    }
                }
                else
                {
                    // An empty poll gets the same health check as in BindToItems, then a
                    // one-second wait.
                    CheckIfAllThreadsFinished();
                    System.Threading.Thread.Sleep(1000);
                }
            }
            // After this level is done, the items inside item attachments are processed by the
            // same method, one level deeper each time.
            foreach (BrametraAttachment attachment in allAttachmentsMap.Values)
            {
                this.LoadEmbeddedItemAttachments(attachment, failedItems, allItemAttachmentsMap);
            }
        }

        /// <summary>
        /// Returns text that still reads well when the item or its id is null, for example
        /// "FailedItem Id is null.".
        /// </summary>
        private String FormatFailedItem(BrametraItem item, String startText)
        {
            if (item == null)
            {
                return startText + " is null.";
            }
            if (item.Id == null)
            {
                return startText + " Id is null.";
            }
            return string.Format("{0} is {1}.", startText, item.Id);
        }

        /// <summary>
        /// True only for the invalid-argument error on meeting-request non-delivery reports; a null
        /// code is never skipped.
        /// </summary>
        private Boolean _SkipReportFailedItem(ServiceError? errorCode, String itemClass)
        {
            if (errorCode == null)
            {
                return false;
            }
            if (itemClass == "REPORT.IPM.Schedule.Meeting.Request.NDR" && errorCode == ServiceError.ErrorInvalidArgument)
            {
                return true;// known microsof issue will skip b/c it will cause false-postive report warning
            }
            return false;
        }


        /// <summary>
        /// Walks up from an attachment to the top-level item. If the attachment's owner is itself
        /// the item inside another item attachment in the map, the search repeats from that
        /// attachment, and the chain ends at an item that no attachment contains.
        /// </summary>
        private BrametraItem _FindFailedItem(String attachmentId, Dictionary<String, BrametraAttachment> allItemAttachmentsMap)
        {
            BrametraItem item = allItemAttachmentsMap[attachmentId].Owner;

            // For an attachment on an item that sits in item attachment X, which in turn belongs
            // to message M, the walk returns M.
            foreach (var pair in allItemAttachmentsMap)
            {
                EwsItemAttachment itemAttachment = pair.Value as EwsItemAttachment;
                if (itemAttachment != null && itemAttachment.Item != null && itemAttachment.Item == item)
                {
                    return this._FindFailedItem(pair.Key, allItemAttachmentsMap);
                }
            }

            return item;
        }

        /// <summary>
        /// Only item attachments with a loaded item are processed; their own attachments are loaded
        /// by the same method, with the shared map passed down.
        /// </summary>
        private void LoadEmbeddedItemAttachments(BrametraAttachment attachment, HashSet<BrametraItem> failedItems, Dictionary<String, BrametraAttachment> allItemAttachmentsMap)
        {
            EwsItemAttachment itemAttachment = attachment as EwsItemAttachment;
            if (itemAttachment != null && itemAttachment.Item != null)
            {
                List<BrametraItem> items = new List<BrametraItem>();
                items.Add(itemAttachment.Item);
                this._LoadAttachments(items, failedItems, allItemAttachmentsMap);
            }
        }

        /// <summary>
        /// Records every file and item attachment id in both maps and groups the ids into requests
        /// of at most MaxAttachmentsPerRequest. With 7 ids and a limit of 3, the requests hold 3, 3
        /// and 1 ids.
        /// </summary>
        private List<EwsDownloadRequest> GenerateAttachmentRequests(BrametraAttachmentCollection attachments, Dictionary<String, BrametraAttachment> allAttachmentsMap, Dictionary<String, BrametraAttachment> allItemAttachmentsMap)
        {
            List<EwsDownloadRequest> requests = new List<EwsDownloadRequest>();
            List<string> tmp = new List<string>();
            string id = null;
            foreach (BrametraAttachment attachment in attachments)
            {
                EwsFileAttachment fileAttachment = attachment as EwsFileAttachment;
                if (fileAttachment != null)
                {
                    id = ((EwsAttachmentId)fileAttachment.Id).Id;
                    Logger.LogDebug(string.Format("Adding a file attachment #{0} to a request.", id));
                    tmp.Add(id);
                    allAttachmentsMap.Add(id, fileAttachment);
                    allItemAttachmentsMap.Add(id, fileAttachment);
                }
                else
                {
                    EwsItemAttachment itemAttachment = attachment as EwsItemAttachment;
                    if (itemAttachment != null)
                    {
                        id = ((EwsAttachmentId)itemAttachment.Id).Id;
                        Logger.LogDebug(string.Format("Adding an item attachment #{0} to a request.", id));
                        tmp.Add(id);
                        allAttachmentsMap.Add(id, itemAttachment);
                        allItemAttachmentsMap.Add(id, itemAttachment);
                    }
                    else
                    {
                        // Nothing can be here.
                    }
                }

                // A request is closed as soon as it reaches the limit, and a fresh list is started
                // for the next ones.
                if (tmp.Count >= ewsConfig_.MaxAttachmentsPerRequest)
                {
                    requests.Add(new EwsDownloadRequest(tmp));
                    tmp = new List<string>();
                }
            }
            // Remaining ids form a final, shorter request.
            if (tmp.Count > 0)
            {
                requests.Add(new EwsDownloadRequest(tmp));
            }

            return requests;
        }

        /// <summary>
        /// Collects the ids of file and item attachments, and fills the optional map when one is
        /// given; other attachment kinds are ignored.
        /// </summary>
        private List<String> ListAttachmentIds(IEnumerable<BrametraAttachment> attachments, Dictionary<String, BrametraAttachment> allAttachmentsMap)
        {
            List<String> ids = new List<String>();
            string id = null;
            foreach (BrametraAttachment attachment in attachments)
            {
                EwsFileAttachment fileAttachment = attachment as EwsFileAttachment;
                if (fileAttachment != null)
                {
                    id = ((EwsAttachmentId)fileAttachment.Id).Id;
                    ids.Add(id);
                    // A null map means only the ids are wanted.
                    if (allAttachmentsMap != null)
                    {
                        allAttachmentsMap.Add(id, fileAttachment);
                    }
                }
                else
                {
                    EwsItemAttachment itemAttachment = attachment as EwsItemAttachment;
                    if (itemAttachment != null)
                    {
                        id = ((EwsAttachmentId)itemAttachment.Id).Id;
                        ids.Add(id);
                        if (allAttachmentsMap != null)
                        {
                            allAttachmentsMap.Add(id, itemAttachment);
                        }
                    }
                    else
                    {
                        // Nothing can be here.
                    }
                }
            }
            return ids;
        }

        /// <summary>
        /// Deletes subfolders first when asked, then deletes items in pages of 100 until the server
        /// reports no more.
        /// </summary>
        internal override void EmptyFolder(BrametraFolderId folderId, BrametraDeleteMode deleteMode, bool deleteSubFolders)
        {
            if (deleteSubFolders)
            {
                // Only the first 300 subfolders in the listing are deleted.
                foreach (BrametraFolder subFolder in FindFolders(folderId, new BrametraFolderView(300)))
                {
                    subFolder.Delete(deleteMode);
                }
            }

            BrametraPropertySet propertySet = new BrametraPropertySet(BrametraBasePropertySet.IdOnly, BrametraItemSchema.ItemClass, BrametraItemSchema.LastModifiedTime);
            // The offset stays 0: each pass deletes the page it found, so the next search starts
            // again at the front of what is left.
            int offset = 0;
            BrametraFindItemsResults<BrametraItem> results = null;
            do
            {
                // Only the class and last-modified time are requested, since nothing but the ids
                // is needed for deletion.
                BrametraItemView view = new BrametraItemView(100, offset, BrametraOffsetBasePoint.Beginning);
                view.PropertySet = propertySet;
                view.Traversal = BrametraItemTraversal.Shallow;
                results = FindItems(folderId, view);
                if (results.Items.Count > 0)
                {
                    DeleteItems(GetItemsIdsFor(results.Items), deleteMode);
                }
            } while (results.MoreAvailable);
        }

        /// <summary>
        /// Single-item form of the bulk bind; returns null when the item could not be read.
        /// </summary>
        internal override BrametraItem BindToItem(BrametraItem item, BrametraPropertySet propertySet)
        {
            List<BrametraItem> list = BindToItems(new BrametraItem[] { item }, propertySet);
            if (list == null || list.Count == 0)
            {
                return null;
            }
            return list[0];
        }

        /// <summary>
        /// Saves one item into the destination folder. Appointments have their modified occurrences
        /// taken out and saved after the series. The saved item takes the new server id. Failures
        /// count toward the consecutive-failure limit; a busy server is always rethrown.
        /// </summary>
        internal override void SaveItem(BrametraItem item, BrametraFolderId destFolderId)
        {
            try
            {
                EwsItemToItemConverter ewsItemToItemConverter = new EwsItemToItemConverter(ewsClient_.ExchangeService);
                // Modified occurrences are stored as item attachments with a fixed occurrence
                // class; they are taken out before conversion and written after the master exists.
                if (item is IBrametraAppointment)
                {
                    var modifiedOccurrencesList = new List<BrametraItemAttachment>();
                    foreach (var attachment in item.Attachments)
                    {
                        var itemAttachment = attachment as BrametraItemAttachment;
                        if (itemAttachment == null) continue;
                        if (itemAttachment.Item == null) continue;
                        if (itemAttachment.Item.ItemClass != "IPM.OLE.CLASS.{00061055-0000-0000-C000-000000000046}") continue;
                        modifiedOccurrencesList.Add(itemAttachment);
                    }

                    // Removal happens after the scan so the collection is not changed while it is
                    // being enumerated.
                    foreach (var attachment in modifiedOccurrencesList)
                    {
                        item.Attachments.InternalRemove(attachment);
                    }

                    Item exchangeItemAppointment = ewsItemToItemConverter.Convert(item);

                    // The id is set after saving, so the Brametra item then refers to the new
                    // server copy.
                    SaveExchangeAppointment((Appointment)exchangeItemAppointment, destFolderId, modifiedOccurrencesList, item.UniqueId);
                    ((EwsItem)item).SetId(new EwsItemId(exchangeItemAppointment.Id));
                }
                else
                {
                    Item exchangeItem = ewsItemToItemConverter.Convert(item);
                    SaveExchangeItem(exchangeItem, destFolderId);
                    ((EwsItem)item).SetId(new EwsItemId(exchangeItem.Id));
                }

                // A success sets the count back, so only failures in a row count toward the limit.
                uploadFailuresCounter_ = 0;
                if (pi_ != null)
                {
                    ++pi_.DataDownloaded["items"];
                }
            }
            catch (BrametraServerBusyException)
            {
                throw;
            }
            catch (Exception e)
            {
                // Below the limit the failure is reported and may be skipped; once the limit is
                // passed the run aborts.
                ++uploadFailuresCounter_;
                if (uploadFailuresCounter_ > maxUploadFailuresCounter_)
                {
                    throw new BrametraException("The maximum number of failures was reached.");
                }

                _ReportFailedItem(e.Message, item);
            }
        }

        /// <summary>
        /// Saves a converted item. Contacts, lists, appointments and tasks aimed at a folder other
        /// than their default are first created in the default folder and then moved, or sent to
        /// Deleted Items when that is the target.
        /// </summary>
        private void SaveExchangeItem(Item item, BrametraFolderId destFolderId)
        {
            if (((item.ItemClass == "IPM.Contact" || item.ItemClass == "IPM.DistList") && destFolderId.WellknownFolderName != BrametraWellKnownFolderName.Contacts)
                    || (item.ItemClass == "IPM.Appointment" && destFolderId.WellknownFolderName != BrametraWellKnownFolderName.Calendar)
                    || (item.ItemClass == "IPM.Task" && destFolderId.WellknownFolderName != BrametraWellKnownFolderName.Tasks))
            {
                // Creates items in the matching default folder first. Sometimes a folder will be "well known" but an item won't be able to be created in it.
                BrametraWellKnownFolderName draftsWellknownId = BrametraWellKnownFolderName.Inbox; // this is the default for generic items such as emails,...
                switch (item.ItemClass)
                {
                    case "IPM.Contact":
                    case "IPM.DistList":
                        draftsWellknownId = BrametraWellKnownFolderName.Contacts;
                        break;
                    case "IPM.Appointment":
                        draftsWellknownId = BrametraWellKnownFolderName.Calendar;
                        break;
                    case "IPM.Task":
                        draftsWellknownId = BrametraWellKnownFolderName.Tasks;
                        break;
                }

                // The item is created in the default folder for its class first, then moved to the
                // real destination.
                ewsClient_.SaveItem(item, TranslateFolderId(new EwsFolderId(this, draftsWellknownId, selectedMailbox_)));
                // Deleted Items is reached through a delete that moves the item there, not through
                // a move to that folder.
                if (destFolderId.WellknownFolderName == BrametraWellKnownFolderName.DeletedItems)
                {
                    ewsClient_.DeleteItem(item, DeleteMode.MoveToDeletedItems);
                }
                else
                {
                    ewsClient_.MoveItem(item, TranslateFolderId(destFolderId));
                }
            }
            else
            {
                ewsClient_.SaveItem(item, TranslateFolderId(destFolderId));
            }
        }

        /// <summary>
        /// Saves an appointment without sending invitations. Deleted Items is reached by saving in
        /// the calendar and then deleting. If saving directly fails, the appointment is saved in
        /// the calendar and then moved. Modified occurrences are applied last in every case.
        /// </summary>
        private void SaveExchangeAppointment(Appointment app, BrametraFolderId destFolderId, List<BrametraItemAttachment> modifiedOccurrences, BrametraUniqueId uniqueId)
        {
            if (destFolderId.WellknownFolderName == BrametraWellKnownFolderName.DeletedItems)
            {
                ewsClient_.SaveAppointment(app, TranslateFolderId(new EwsFolderId(this, BrametraWellKnownFolderName.Calendar, selectedMailbox_)),
                    SendInvitationsMode.SendToNone);
                ewsClient_.DeleteItem(app, DeleteMode.MoveToDeletedItems);
            }
            else
            {
                // Any failure of the direct save triggers the calendar-then-move route.
                try
                {
                    ewsClient_.SaveAppointment(app, TranslateFolderId(destFolderId), SendInvitationsMode.SendToNone);
                }
                catch (Exception)//exchange 2013
                {
                    ewsClient_.SaveAppointment(app, TranslateFolderId(new EwsFolderId(this, BrametraWellKnownFolderName.Calendar, selectedMailbox_)),
                        SendInvitationsMode.SendToNone);
                    ewsClient_.MoveItem(app, TranslateFolderId(destFolderId));
                }
            }

            // Occurrences can only be updated once the series exists in its final folder.
            SaveModifiedOccurrences(modifiedOccurrences, destFolderId, uniqueId);
        }

        /// <summary>
        /// Applies subject and body of saved modified occurrences to the matching occurrences of
        /// the new series. It searches a calendar window around the original occurrence times and
        /// matches by series unique id and start time. Failures are logged as warnings and never
        /// thrown.
        /// </summary>
        private void SaveModifiedOccurrences(List<BrametraItemAttachment> modifiedOccurrences, BrametraFolderId destFolderId, BrametraUniqueId uniqueId)
        {
            try
            {
                // Start and end begin at the extreme values so the first replace time sets both.
                DateTime start = DateTime.MaxValue;
                DateTime end = DateTime.MinValue;
                Dictionary<DateTime, BrametraItemAttachment> map = new Dictionary<DateTime, BrametraItemAttachment>();
                //There are no InternalDateTimes on an Item, so we will use the ExceptionReplaceTime of the ItemAttachment which is generated for each exception.
                foreach (BrametraItemAttachment exception in modifiedOccurrences)
                {
                    if (exception.ExceptionReplaceTime != null)
                    {
                        if (exception.ExceptionReplaceTime.Value > end)
                        {
                            end = exception.ExceptionReplaceTime.Value;
                        }
                        if (exception.ExceptionReplaceTime.Value < start)
                        {
                            start = exception.ExceptionReplaceTime.Value;
                        }
                        // The map is keyed by exception start time because the calendar view
                        // returns occurrences at their current, modified start.
                        map[exception.ExceptionStartTime.Value] = exception;
                    }
                }
                // The window is widened by one day at each end: replace times on day 3 and day 10
                // give a search from day 2 to day 11.
                end = end.AddDays(1);
                start = start.AddDays(-1);

                //Use the CalendarView for the appointment occurrences because AppointmentView doesn't include the ExceptionReplaceTime
                CalendarFolder parent = CalendarFolder.Bind(ExchangeService, destFolderId.WellknownFolderName == BrametraWellKnownFolderName.DeletedItems ? WellKnownFolderName.DeletedItems : TranslateFolderId(destFolderId), new PropertySet());
                // At most 1000 occurrences are read within the window.
                CalendarView view = new CalendarView(start, end, 1000);
                view.PropertySet = Translater.TranslatePropertySet(new BrametraPropertySet(BrametraBasePropertySet.IdOnly, BrametraItemSchema.UniqueId, BrametraItemSchema.SearchKey, BrametraItemSchema.ChangeKey, BrametraItemSchema.LastModifiedTime));
                view.PropertySet.Add(new ExtendedPropertyDefinition(ItemProperty.PidTagExceptionReplaceTime.Tag(), MapiPropertyType.SystemTime));
                view.PropertySet.Add(AppointmentSchema.Start);
                foreach (Appointment occurrence in parent.FindAppointments(view))
                {
                    try
                    {
                        EwsAppointment ewsocc = new EwsAppointment(this, occurrence);
                        // Only occurrences of the series just saved are updated; other
                        // appointments in the window are skipped.
                        if (ewsocc.UniqueId != uniqueId)
                        {
                            continue;
                        }

                        // Occurrences whose start has no saved exception are left unchanged.
                        if (map.ContainsKey(occurrence.Start))
                        {
                            EwsItemToItemConverter ewsItemToItemConverter = new EwsItemToItemConverter(ewsClient_.ExchangeService);

                            Item exchangeItem = ewsItemToItemConverter.Convert(map[occurrence.Start].Item);
                            occurrence.Subject = exchangeItem.Subject;
                            occurrence.Body = exchangeItem.Body;
                            // Only subject and body are taken from the saved exception; the update
                            // overwrites server values and sends nothing.
                            occurrence.Update(ConflictResolutionMode.AlwaysOverwrite, SendInvitationsOrCancellationsMode.SendToNone);
                        }
                    }
                    catch (Exception e)
                    {
                        this.Logger.LogWarning(String.Format("Cannot save modified occurrence: {0}", e));
                    }
                }
            }
            catch (Exception e)
            {
                this.Logger.LogWarning(String.Format("Cannot save modified occurrences: {0}", e));
            }
        }

        /// <summary>
        /// Returns the value of the first extended property whose property set and tag both match,
        /// or null.
        /// </summary>
        public static object GetExtendedProperty(Item item, Guid propertySetId, ItemProperty itemProperty)
        {
            int propertyId = itemProperty.Tag();
            foreach (ExtendedProperty property in item.ExtendedProperties)
            {
                if (property.PropertyDefinition.PropertySetId != null &&
                    property.PropertyDefinition.PropertySetId.Value == propertySetId &&
                    property.PropertyDefinition.Id != null &&
                    property.PropertyDefinition.Id == propertyId)
                {
                    return property.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the value of the first extended property with a matching tag in any property
        /// set, or null.
        /// </summary>
        public static object GetExtendedProperty(Item item, ItemProperty itemProperty)
        {
            int propertyId = itemProperty.Tag();
            foreach (ExtendedProperty property in item.ExtendedProperties)
            {
                if (property.PropertyDefinition.Id != null &&
                    property.PropertyDefinition.Id == propertyId)
                {
                    return property.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Moves one item and returns the same Brametra object. Any failure, whether a thrown
        /// exception, an error reply or an unexpected number of replies, becomes a
        /// BrametraException.
        /// </summary>
        internal override BrametraItem MoveItem(BrametraItem item, BrametraFolderId destFolderId)
        {
            EwsItemId ewsItemId = item.Id as EwsItemId;
            EwsFolderId ewsDestFolderId = destFolderId as EwsFolderId;
            ServiceResponseCollection<MoveCopyItemResponse> ewsMoveCopyItemResponses = null;
            try
            {
                ewsMoveCopyItemResponses = ewsClient_.MoveItems(new ItemId[] { ewsItemId.ItemID }, ewsDestFolderId.FolderID);
            }
            catch (Exception e)
            {
                ThrowBrametraException(e);
            }

            // One id was sent, so exactly one reply is expected; anything else is treated as an
            // unexpected error.
            if (ewsMoveCopyItemResponses != null && ewsMoveCopyItemResponses.Count == 1) // Count will always be 1 base on the provided input.
            {
                if (ewsMoveCopyItemResponses[0].Result == ServiceResult.Success)
                {
                    return item;
                }
                else
                {
                    throw new BrametraException(ewsMoveCopyItemResponses[0].ErrorMessage);
                }
            }
            else
            {
                throw new BrametraException("Cannot move the item: Unexpected error.");
            }
        }

        /// <summary>
        /// Deletes one item with no cancellations and all task occurrences affected; an error reply
        /// or an unexpected number of replies throws.
        /// </summary>
        internal override void DeleteItem(BrametraItem item, BrametraDeleteMode deleteMode)
        {
            ServiceResponseCollection<ServiceResponse> ewsServiceResponses = ewsClient_.DeleteItems(new ItemId[] { Translater.TranslateItemId(item.Id) },
                Translater.TranslateDeleteMode(deleteMode), SendCancellationsMode.SendToNone, AffectedTaskOccurrence.AllOccurrences);
            if (ewsServiceResponses != null && ewsServiceResponses.Count == 1) // Count will always be 1 base on the provided input.
            {
                if (ewsServiceResponses[0].Result == ServiceResult.Success)
                {
                    return;
                }
                else
                {
                    throw new BrametraException(ewsServiceResponses[0].ErrorMessage);
                }
            }
            else
            {
                throw new BrametraException("Cannot delete the item: Unexpected error.");
            }
        }

        /// <summary>
        /// Builds an empty item of the EWS type that matches its class; all three meeting-response
        /// classes map to one type and unknown classes become a plain EwsItem. The class string is
        /// then stored on the item as given.
        /// </summary>
        public override BrametraItem CreateItem(string itemClass)
        {
            BrametraItem item = null;
            switch (itemClass)
            {
                case "IPM.Note":
                    item = new EwsEmailMessage(this);
                    break;
                case "IPM.Activity":
                    item = new EwsActivity(this);
                    break;
                case "IPM.Contact":
                    item = new EwsContact(this);
                    break;
                case "IPM.DistList":
                    item = new EwsContactGroup(this);
                    break;
                case "IPM.Appointment":
                    item = new EwsAppointment(this);
                    break;
                case "IPM.Schedule.Meeting.Canceled":
                    item = new EwsMeetingCancellation(this);
                    break;
                case "IPM.Schedule.Meeting.Resp.Pos":
                case "IPM.Schedule.Meeting.Resp.Tent":
                case "IPM.Schedule.Meeting.Resp.Neg":
                    item = new EwsMeetingResponse(this);
                    break;
                case "IPM.StickyNote":
                    item = new EwsStickyNote(this);
                    break;
                case "IPM.Task":
                    item = new EwsTask(this);
                    break;
                default:
                    item = new EwsItem(this);
                    break;
            }
            item.ItemClass = itemClass;
            return item;
        }

        /// <summary>
        /// Decides which folders are not read. An empty class is never skipped; mail and contact
        /// folders are skipped by particular display names, and a fixed set of system folder
        /// classes is always skipped.
        /// </summary>
        internal override bool SkipFolderToRead(string folderClass, string displayName, BrametraWellKnownFolderName? wellKnownFolderName)
        {
            // The well-known name parameter is not used in this decision.
            if (string.IsNullOrEmpty(folderClass))
            {
                return false;
            }
            switch (folderClass)
            {
                case "IPF.Note":
                    if (displayName == "Sync Issues" || displayName == "SmsAndChatsSync") // Unnecessary since these folder are new in Exchange 2013 CU5 and above
                    {
                        return true;
                    }
                    break;
                case "IPF.Contact":
                    if (displayName == "ExternalContacts" || displayName == "PersonMetadata" // Unnecessary since these folder are new in Exchange 2013 CU5 and above
                        || displayName == "Companies" || displayName == "Organizational Contacts") // Unnecessary since these folder are new in Exchange server above Exchange 2019 CU4
                    {
                        return true;
                    }
                    break;
                case "IPF": // Unnecessary since these folder are new in Exchange 2013 and above
                case "IPF.Files": // Unnecessary since these folder are new in Exchange 2013 and above
                case "IPF.Configuration": // Contains Categories folder
                case "IPF.Contact.MOC.QuickContacts": // Unnecessary since these folder are new in Exchange 2013 CU5 and above
                case "IPF.Contact.MOC.ImContactList": // Unnecessary since these folder are new in Exchange 2013 CU5 and above
                case "IPF.Contact.GalContacts": // Unnecessary since these folder are new in Exchange 2013 CU5 and above
                case "IPF.Contact.RecipientCache": // Unnecessary since these folder are new in Exchange 2013 CU5 and above
                case "IPF.Contact.PeopleCentricConversationBuddies": // Unnecessary since these folder are new in Exchange 2013 CU5 and above
                case "IPF.Note.SocialConnector.FeedItems": // Unnecessary since these folder are new in Exchange 2013 CU5 and above
                case "IPF.Note.OutlookHomepage": // Unnecessary since these folder are new in Exchange 2013 CU5 and above
                case "IPF.StoreItem.EventCheckPoints": // Unnecessary since these folder are new in Exchange 2019 CU4 and above
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Decides during a restore which folders directly under the mailbox root are not created.
        /// Recoverable items, historical items and archives are skipped unless their restore option
        /// is on. Folders are matched by well-known name when one is given, otherwise by the saved
        /// display name.
        /// </summary>
        internal override bool SkipFolderToSave(BrametraFolderId parentFolderId, string folderClass, string displayName, BrametraWellKnownFolderName? wellKnownFolderName)
        {
            if (ewsConfig_.RestoreFolderMappingOptions != null)
            {
                // Without restore mapping options, or below other parents, nothing is skipped.
                if (parentFolderId.WellknownFolderName != null && parentFolderId.WellknownFolderName.Value == BrametraWellKnownFolderName.MsgFolderRoot)
                {
                    if (wellKnownFolderName != null)
                    {
                        if (wellKnownFolderName.Value == BrametraWellKnownFolderName.RecoverableItemsRoot && !ewsConfig_.RestoreFolderMappingOptions.RestoreRecoverableItems)
                        {
                            return true;
                        }
                        if (wellKnownFolderName.Value == BrametraWellKnownFolderName.HistoricalItems && !ewsConfig_.RestoreFolderMappingOptions.RestoreHistoricalItems)
                        {
                            return true;
                        }
                        if ((wellKnownFolderName.Value == BrametraWellKnownFolderName.ArchiveMsgFolderRoot
                            || wellKnownFolderName.Value == BrametraWellKnownFolderName.ArchiveRecoverableItemsRoot)
                            && !ewsConfig_.RestoreFolderMappingOptions.RestoreInPlaceArchives)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        // Without a well-known name, a folder is compared by display name with the
                        // names Open saved; an unsaved name cannot match.
                        if (!ewsConfig_.RestoreFolderMappingOptions.RestoreRecoverableItems)
                        {
                            string recoverableItemsRootDisplayName = GetDisplayNameForWellknownName(BrametraWellKnownFolderName.RecoverableItemsRoot);
                            if (!string.IsNullOrEmpty(recoverableItemsRootDisplayName) && displayName == recoverableItemsRootDisplayName)
                            {
                                return true;
                            }
                        }
                        if (!ewsConfig_.RestoreFolderMappingOptions.RestoreHistoricalItems)
                        {
                            string historicalItemsDisplayName = GetDisplayNameForWellknownName(BrametraWellKnownFolderName.HistoricalItems);
                            if (!string.IsNullOrEmpty(historicalItemsDisplayName) && displayName == historicalItemsDisplayName)
                            {
                                return true;
                            }
                        }
                        if (!ewsConfig_.RestoreFolderMappingOptions.RestoreInPlaceArchives)
                        {
                            string archiveMsgFolderRootDisplayName = GetDisplayNameForWellknownName(BrametraWellKnownFolderName.ArchiveMsgFolderRoot);
                            if (!string.IsNullOrEmpty(archiveMsgFolderRootDisplayName) && displayName == archiveMsgFolderRootDisplayName)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Skips Teams message items by class prefix; an empty class is read.
        /// </summary>
        internal override bool SkipItemToRead(string itemClass)
        {
            return (!string.IsNullOrEmpty(itemClass) && itemClass.StartsWith("IPM.SkypeTeams")); // Unnecessary since these items are new Teams messages which are supported in on-prem environments of Exchange Server 2019 CU8 and above. Failing with EWS access violation when attempting to read them.
        }

        internal override bool SkipItemToSave(string itemClass)
        {
            return false;
        }

        /// <summary>
        /// Any folder that would be read may be cleared.
        /// </summary>
        internal override bool CanFolderBeCleared(BrametraFolder folder)
        {
            return !SkipFolderToRead(folder.FolderClass, folder.DisplayName, folder.WellKnownFolderName);
        }

        /// <summary>
        /// Only folders without a well-known name can be deleted, and a mail folder named "Clutter"
        /// is kept as well.
        /// </summary>
        internal override bool CanFolderBeDeleted(BrametraFolder folder)
        {
            return folder.WellKnownFolderName == null && !(folder.FolderClass == "IPF.Note" && folder.DisplayName == "Clutter"); // IPF.Note.Clutter found in Unlimited Archive. The system will create this in the background
        }
        #endregion
    }
}
