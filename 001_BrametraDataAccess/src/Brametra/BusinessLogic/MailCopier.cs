/*
 * Drives mailbox backup and restore: data is read from a source data service through a request
 * queue worked by a separate thread, and written to a destination data service that mirrors the
 * folder tree and receives only items not already present. Public entry points set State to
 * Running, choose the mailboxes (an explicit list, group members or the whole tenant), then take
 * each mailbox through Copy, which opens both sides, builds a progress tree and recurses through
 * ImportFolder and ImportItems. ConnectToSource must run first, because it creates source_, starts
 * its thread and attaches the callbacks the copy methods rely on. Progress in pi_, per-mailbox
 * results in RunResult and the current mailbox and folder fields are shared state updated
 * throughout. Connection failures are retried until a disconnection time budget runs out.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Collections.ObjectModel;

using Microsoft.Exchange.WebServices.Data;

using Brametra.DataAccess;
using Brametra.DataAccess.EWS;
using Brametra.DataAccess.Common;

namespace Brametra.BusinessLogic
{
    /// <summary>
    /// Inherits from MailTool the source_ and dest_ services, requestQueue_, logger_, RunResult,
    /// State and the helpers used below. A run keeps one source, while CreateDest recreates the
    /// destination for each mailbox and for public folders.
    /// </summary>
    public class MailCopier : MailTool
    {
        /// <summary>
        /// Handlers receive the same pi_ instance on every call, with Message, DetailMessage and
        /// SendMessageOnly overwritten just before the call.
        /// </summary>
        public delegate void CopyingProgressDelegate(CopyingProgressInformation progressInformation);

        /// <summary>
        /// One progress object reused for the whole run and handed to the progress callback on each
        /// report; its Root tree and its MailboxesCounters entries 'total', 'processed' and
        /// 'failed' feed the summaries and the all-mailboxes-failed check.
        /// </summary>
        private CopyingProgressInformation pi_ = new CopyingProgressInformation();
        /// <summary>
        /// Progress node of the folder ImportFolder is working in; Copy's handler for
        /// BrametraProcessingFolderException marks this node Processed so the next attempt skips
        /// it, which is why ImportFolder restores it after each recursive call.
        /// </summary>
        private FolderCopyingProgressInformation currentProcessingFpi_;
        /// <summary>
        /// Set only while dest_.CopyItems runs, so OnItemSaved credits the right folder; outside
        /// that window it is null and saves are not counted.
        /// </summary>
        private FolderCopyingProgressInformation currentSavingFpi_;
        protected event CopyingProgressDelegate OnSendProgress;
        /// <summary>
        /// Stack of property bags (display name, class, well-known name) for the folders being
        /// descended. It is used to tell whether the current folder lies inside Historical Items,
        /// and it is passed to MoveItemsToHistoricalItems along with item ids.
        /// </summary>
        private List<BrametraPropertyBag> _currentProcessingFolderList = new List<BrametraPropertyBag>();
        /// <summary>
        /// Set once Copy has scanned the source tree, so connection retries within one Copy reuse
        /// the tree and its Processed states instead of rescanning; cleared at the start of each
        /// Copy.
        /// </summary>
        private bool folderTreeBuilt_ = false;
        /// <summary>
        /// Text of the last summary written by a copy method; GetSummary returns it.
        /// </summary>
        private string summary_ = "";
        private string username_ = "";
        private string userGuid_ = "";
        /// <summary>
        /// currentMailboxName_ and currentSmtpAddress_ identify the mailbox being copied: they name
        /// the progress root, decide whether full access is requested for the source, and appear in
        /// failed-item reports.
        /// </summary>
        private string currentMailboxName_ = "";
        private string currentSmtpAddress_ = "";
        private string currentFolderName_ = "";
        /// <summary>
        /// Incremented when Copy gets BrametraMailboxAccessDeniedException; any non-zero value adds
        /// one run-level warning at the end of a multi-mailbox or PST restore run.
        /// </summary>
        private int throlledMailboxCount_ = 0;
        /// <summary>
        /// Folders skipped within the current Copy after BrametraProcessingFolderException; more
        /// than 3 abandons the mailbox with BrametraAttemptLimitReachedForMailbox.
        /// </summary>
        private int skippedFolderCount_ = 0;
        /// <summary>
        /// UTF-8 without a byte-order mark and without throwing on invalid bytes, used for appends
        /// to the failed-items file so repeated appends do not put marks inside the file.
        /// </summary>
        static readonly Encoding _utf8Encoder = new UTF8Encoding(false, false);

        /// <summary>
        /// Wait after BrametraServerBusyException, next to the general connection retry wait below;
        /// ConnectToSource replaces both defaults from settings for EWS and IMAP sources.
        /// </summary>
        private int serverBusyRetryTimeInSeconds_ = 300;
        private int connectionRetryTimeInSeconds_ = 120;

        // total time the backup/restore process should contain incomplete results due to network issue
        public int TotalDisconnectionTimeInMinutes {get;set;}
        // ignore historical items
        public bool IgnoreHistoricalItems { get; set; }

        /// <summary>
        /// Work queue for the multi-mailbox backup loop; the same instance is given to
        /// PSTRebuildManager, and each entry carries a state that tells the loop whether a PST
        /// rebuild preceded it.
        /// </summary>
        private SynchronizedQueue<MailboxContext> _mailboxesToBackupQueue = new SynchronizedQueue<MailboxContext>();
        private PSTRebuildManager _rebuildManager;

        /// <summary>
        /// Created lazily on first use; _Stop reads the backing field directly so stopping never
        /// creates a manager.
        /// </summary>
        PSTRebuildManager RebuildManager
        {
            get
            {
                if (_rebuildManager == null)
                {
                    _rebuildManager = new PSTRebuildManager(logger_, _mailboxesToBackupQueue);
                }
                return _rebuildManager;
            }
        }

        public string ExternalAppId
        {
            get { return _externalAppId; }
        }

        /// <summary>
        /// Settings are loaded first, so TotalDisconnectionTimeInMinutes and IgnoreHistoricalItems
        /// hold values even if ConnectToSource is never called. By default only the main mailbox is
        /// copied and the source folder tree is scanned in full for progress.
        /// </summary>
        public MailCopier(int taskID, string taskName, string logsDir = "", BrametraLogger.LoggingLevel level = BrametraLogger.LoggingLevel.DEBUG, string externalAppId = "", 
            string externalAppVersion = "", string supportCompany = "", bool isRunTime = true) : base(taskID, taskName, logsDir, level, isRunTime)
        {
            _externalAppId = externalAppId;
            _externalAppVersion = externalAppVersion;
            _supportCompany = supportCompany;
            LoadConfigFromIni();

            // A thread's Name can be set only once, so it is set only when the thread has no name yet.
            if (Thread.CurrentThread.Name == null)
                Thread.CurrentThread.Name = "Main thread";
            DownloadMainMailbox = true;
            DownloadArchiveMailbox = false;
            DownloadPublicFolders = false;

            BuildSourceFolderTree = true;
        }

        /// <summary>
        /// Reads the two common settings after AppSettings.Load; the data-service specific settings
        /// are read later in ConnectToSource.
        /// </summary>
        private void LoadConfigFromIni()
        {
            AppSettings.Load();

            TotalDisconnectionTimeInMinutes = AppSettings.GetAppProperty<int>(AppPropertySection.Common, AppPropertyId.TotalDisconnectionTimeInMinutes);
            IgnoreHistoricalItems = AppSettings.GetAppProperty<bool>(AppPropertySection.Common, AppPropertyId.IgnoreHistoricalItems);
        }

        /// <summary>
        /// Bytes reported by the source data service; 0 until ConnectToSource has created source_.
        /// </summary>
        public long TotalBytesReceived
        {
            get
            {
                if (source_ != null) return source_.TotalBytesReceived;
                return 0;
            }
        }

        /**
		* Main mailbox
		*/
        public bool DownloadMainMailbox
        {
            get;set;
        }

        /**
		* Archive mailbox
		*/
        public bool DownloadArchiveMailbox
        {
            get;set;
        }

        /**
		* Public folders
		*/
        public bool DownloadPublicFolders
        {
            get;set;
        }

        /*
		*  Building a source folder tree is useful for getting detailed folder progress information (total count of folders and count of processed folders.) 
		*  When choosing mailboxes for download it doesn't need to build the tree. So there is an option to turn off for performance improvement
		*/
        public bool BuildSourceFolderTree
        {
            get;set;
        }

        /// <summary>
        /// Values compared in this class: 'selected_mailboxes', 'all_mailboxes', 'all_groups',
        /// 'all_groups_except', 'all_security_groups' and 'selected_security_groups'. When
        /// mailboxes are resolved, any value other than the first two means all mailboxes except
        /// the selection.
        /// </summary>
        public string MailboxesSelectionKind { get;set; }

        /// <summary>
        /// Lists mailboxes and distribution groups from PowerShell cmdlets and security groups from
        /// Microsoft Graph for selection. For a non-EWS source the private overload returns nulls
        /// and the list is built from a SourceFindMailboxesRequest instead. When public folders can
        /// be reached, a 'PublicFolders' entry with recipient type PublicFolderMailbox is appended.
        /// Connection errors are not retried here because processConnectionIssue is false.
        /// </summary>
        public void GetMailboxesAndGroups(out Collection<UserMailbox> mailboxList, out List<Group> groupList, out List<Group> securityGroupList)
        {
            State = States.Running;
            mailboxList = null;
            groupList = null;
            try
            {
                GetMailboxesAndGroups(false, out mailboxList, true, out groupList, true, out securityGroupList);
                if (mailboxList == null)
                {
                    // mailboxList is null at this point, so the request is built from a null
                    // collection; each BrametraMailbox found is converted to a UserMailbox with an
                    // empty third argument.
                    SourceFindMailboxesRequest request = new SourceFindMailboxesRequest(mailboxList);
                    requestQueue_.Put(request);
                    SourceFindMailboxesResponse response = (SourceFindMailboxesResponse)GetSourceResponse();
                    BrametraFindMailboxesResults results = response.Results;
                    mailboxList = new Collection<UserMailbox>();
                    foreach (BrametraMailbox mb in results.Mailboxes)
                    {
                        mailboxList.Add(new UserMailbox(mb.Name, mb.SmtpAddress, "", mb.RecipientType, mb.UserGuid));
                    }
                }


                // The probe opens and then closes the source service, so it runs after the mailbox
                // list is complete.
                if (DoPublicFoldersExist())
                {
                    mailboxList.Add(new UserMailbox("PublicFolders", "", "", "PublicFolderMailbox", ""));
                }
            }
            finally
            {
                State = States.Stopped;
            }
        }

        /// <summary>
        /// Fetches mailboxes (and optionally groups) over one PowerShell session, then optionally
        /// security groups through GraphClient, each step with its own budget of 10 retries. A
        /// retry happens only when processConnectionIssue is true and the failure is a
        /// BrametraConnectionException: the message is reported, the thread waits 120 seconds and
        /// the step repeats. Any other failure, or the 11th connection failure, adds a run-level
        /// error notification and rethrows. For a non-EWS source all three lists stay null.
        /// </summary>
        private void GetMailboxesAndGroups(bool processConnectionIssue, out Collection<UserMailbox> mailboxList, bool getGroups, out List<Group> groupList, bool getSecurityGroups, out List<Group> securityGroupList)
        {
            mailboxList = null;
            groupList = null;
            securityGroupList = null;

            EwsConfig ewsConfig = source_.Config as EwsConfig;
            if (ewsConfig == null) return;

            int attemptsCount = 10;
            while (true)
            {
                try
                {
                    using (ExchangePowerShellCmdletsExecutor ps_executor = new ExchangePowerShellCmdletsExecutor(logger_))
                    {
                        ps_executor.OpenSession(ewsConfig);
                        mailboxList = ps_executor.GetMailboxList();
                        if (getGroups)
                        {
                            groupList = ps_executor.GetGroups();
                        }
                        // CloseSession is reached only on success; when an exception occurs the
                        // using block still disposes the executor before the next attempt.
                        ps_executor.CloseSession();
                        break;
                    }
                }
                catch (Exception ex)
                {
                    logger_.LogError(ex);
                    if (processConnectionIssue && ex is BrametraConnectionException && attemptsCount > 0)
                    {
                        attemptsCount--;
                        SendProgress(ex.Message, true, "", true);
                        WaitBeforeNextAttempt(120);
                        continue;
                    }
                    else
                    {
                        RunResult.Notifications.Add(new Notification(MailboxResultStatus.Error, "A network connection to Office 365 could not be established."));
                        throw;
                    }
                }
            }
            // Security groups start a fresh budget of 10 retries, independent of how many the
            // mailbox step used.
            if (getSecurityGroups)
            {
                attemptsCount = 10;
                while (true)
                {
                    try
                    {
                        GraphClient graphClient = new GraphClient(logger_, ewsConfig);
                        securityGroupList = graphClient.GetSecurityGroups();
                    }
                    catch (Exception ex)
                    {
                        logger_.LogError(ex);
                        if (processConnectionIssue && ex is BrametraConnectionException && attemptsCount > 0)
                        {
                            attemptsCount--;
                            SendProgress(ex.Message, true, "", true);
                            WaitBeforeNextAttempt(120);
                            continue;
                        }
                        else
                        {
                            RunResult.Notifications.Add(new Notification(MailboxResultStatus.Error, "A network connection to Microsoft Graph could not be established."));
                            throw;
                        }
                    }
                    // Reached only when GetSecurityGroups returned without throwing, ending the
                    // retry loop.
                    break;
                }
            }
        }

        /// <summary>
        /// Probes for public folders by opening the source and asking for at most one child of the
        /// public-folders root; any exception means false and is only logged. UseSyncAPI is turned
        /// off for the probe and set back to true in finally on every path. The source service is
        /// closed on both the success and the failure path, so later work starts with it closed;
        /// Copy sends its own SourceOpenRequest.
        /// </summary>
        private bool DoPublicFoldersExist()
        {
            EwsDataService ewsDataService = source_ as EwsDataService;
            if (ewsDataService == null) return false;
            
            try
            {
                ewsDataService.UseSyncAPI = false;
                SourceOpenRequest request = new SourceOpenRequest();
                requestQueue_.Put(request);

                GetSourceResponse();
                CheckState();
                // A successful open resets the reconnection attempt counter.
                numberOfReconnectionAttempts_ = 0;

                BrametraMailbox mailbox = source_.OpenMailbox();
                BrametraFolder folder = mailbox.GetPublicFoldersRoot();

                // A view of size 1 is enough, since only whether the request succeeds matters, not
                // the folders returned.
                SourceFindFoldersRequest findFoldersRequest = new SourceFindFoldersRequest(folder.Id, new BrametraFolderView(1));
                requestQueue_.Put(findFoldersRequest);

                GetSourceResponse();
                SafeCloseDataService(source_);
            }
            catch (Exception ex)
            {
                logger_.LogError(ex);
                SafeCloseDataService(source_);
                return false;
            }
            finally
            {
                ewsDataService.UseSyncAPI = true;
            }

            return true;
        }

        /// <summary>
        /// Configures and connects the source. Timeouts, thread counts, batch sizes and retry waits
        /// are read from AppSettings into the EWS or IMAP config, and for EWS the
        /// EWSThrottleController also receives retry limits and normal and slow mode parameters for
        /// mail, calendar and other folders. Only after that is the source created, its worker
        /// thread started and its callbacks attached, and the private overload then sends the
        /// connect request. is_run_time chooses between retrying connection failures (true) and
        /// rethrowing them at once.
        /// </summary>
        public void ConnectToSource(BrametraConfig sourceConfig, CopyingProgressDelegate onSendProgress, bool is_run_time = false)
        {
            State = States.Running;

            OnSendProgress = onSendProgress;

            try
            {
                ExtractUsername(sourceConfig);

                if (sourceConfig as EwsConfig != null)
                {
                    EwsConfig sourceEwsConfig = (EwsConfig)sourceConfig;
                    sourceEwsConfig.Timeout = AppSettings.GetAppProperty<int>(AppPropertySection.EWS, AppPropertyId.Timeout);
                    sourceEwsConfig.WorkerThreadNumber = AppSettings.GetAppProperty<int>(AppPropertySection.EWSNormalMode, AppPropertyId.WorkerThreadNumber);
                    sourceEwsConfig.ItemsPerRequest = AppSettings.GetAppProperty<int>(AppPropertySection.EWSNormalMode, AppPropertyId.ItemsPerRequest);

                    // The setting is in megabytes and is stored in bytes: a value of 10 becomes 10
                    // * 1024 * 1024 = 10,485,760. ImportItems flushes a batch once the summed item
                    // sizes reach source_.Config.ItemsMaxTotalSize.
                    sourceEwsConfig.ItemsMaxTotalSize = AppSettings.GetAppProperty<int>(AppPropertySection.EWS, AppPropertyId.ItemsMaxTotalSize) * 1024 * 1024;

                    sourceEwsConfig.MaxAttachmentsPerRequest = AppSettings.GetAppProperty<int>(AppPropertySection.EWS, AppPropertyId.MaxAttachmentsPerRequest);

                    serverBusyRetryTimeInSeconds_ = AppSettings.GetAppProperty<int>(AppPropertySection.EWS, AppPropertyId.ServerBusyRetryTimeInSeconds);
                    connectionRetryTimeInSeconds_ = AppSettings.GetAppProperty<int>(AppPropertySection.EWS, AppPropertyId.ConnectionRetryTimeInSeconds);

                    // These values are read by EWSThrottleController during Copy: for each folder
                    // kind, how many retries happen before switching to slow mode and the most
                    // retries allowed.
                    EWSThrottleController.SourceConfig = sourceEwsConfig;

                    EWSThrottleController.MaxRetriesForMailbox = AppSettings.GetAppProperty<int>(AppPropertySection.EWS, AppPropertyId.MaxRetriesForMailbox);

                    EWSThrottleController.RetriesBeforeSwitchToSlowModeForEmailFolders = AppSettings.GetAppProperty<int>(AppPropertySection.EWS, AppPropertyId.RetriesBeforeSwitchToSlowModeForEmailFolders);
                    EWSThrottleController.MaxRetriesForEmailFolders = AppSettings.GetAppProperty<int>(AppPropertySection.EWS, AppPropertyId.MaxRetriesForEmailFolders);
                    EWSThrottleController.RetriesBeforeSwitchToSlowModeForCalendarFolders = AppSettings.GetAppProperty<int>(AppPropertySection.EWS, AppPropertyId.RetriesBeforeSwitchToSlowModeForCalendarFolders);
                    EWSThrottleController.MaxRetriesForCalendarFolders = AppSettings.GetAppProperty<int>(AppPropertySection.EWS, AppPropertyId.MaxRetriesForCalendarFolders);
                    EWSThrottleController.RetriesBeforeSwitchToSlowModeForOtherFolders = AppSettings.GetAppProperty<int>(AppPropertySection.EWS, AppPropertyId.RetriesBeforeSwitchToSlowModeForOtherFolders);
                    EWSThrottleController.MaxRetriesForOtherFolders = AppSettings.GetAppProperty<int>(AppPropertySection.EWS, AppPropertyId.MaxRetriesForOtherFolders);

                    // Normal and slow mode each define worker threads, items per request and a
                    // per-folder item cap per run; a separate pair of modes applies to calendar
                    // folders.
                    EWSThrottleController.NormalMode.WorkerThreadNumber = AppSettings.GetAppProperty<int>(AppPropertySection.EWSNormalMode, AppPropertyId.WorkerThreadNumber);
                    EWSThrottleController.NormalMode.ItemsPerRequest = AppSettings.GetAppProperty<int>(AppPropertySection.EWSNormalMode, AppPropertyId.ItemsPerRequest);
                    EWSThrottleController.NormalMode.MaxItemsPerFolderPerRun = AppSettings.GetAppProperty<int>(AppPropertySection.EWSNormalMode, AppPropertyId.MaxItemsPerFolderPerRun);

                    EWSThrottleController.SlowMode.WorkerThreadNumber = AppSettings.GetAppProperty<int>(AppPropertySection.EWSSlowMode, AppPropertyId.WorkerThreadNumber);
                    EWSThrottleController.SlowMode.ItemsPerRequest = AppSettings.GetAppProperty<int>(AppPropertySection.EWSSlowMode, AppPropertyId.ItemsPerRequest);
                    EWSThrottleController.SlowMode.MaxItemsPerFolderPerRun = AppSettings.GetAppProperty<int>(AppPropertySection.EWSSlowMode, AppPropertyId.MaxItemsPerFolderPerRun);

                    EWSThrottleController.NormalModeForCalendar.WorkerThreadNumber = AppSettings.GetAppProperty<int>(AppPropertySection.EWSCalendarNormalMode, AppPropertyId.WorkerThreadNumber);
                    EWSThrottleController.NormalModeForCalendar.ItemsPerRequest = AppSettings.GetAppProperty<int>(AppPropertySection.EWSCalendarNormalMode, AppPropertyId.ItemsPerRequest);
                    EWSThrottleController.NormalModeForCalendar.MaxItemsPerFolderPerRun = AppSettings.GetAppProperty<int>(AppPropertySection.EWSCalendarNormalMode, AppPropertyId.MaxItemsPerFolderPerRun);

                    EWSThrottleController.SlowModeForCalendar.WorkerThreadNumber = AppSettings.GetAppProperty<int>(AppPropertySection.EWSCalendarSlowMode, AppPropertyId.WorkerThreadNumber);
                    EWSThrottleController.SlowModeForCalendar.ItemsPerRequest = AppSettings.GetAppProperty<int>(AppPropertySection.EWSCalendarSlowMode, AppPropertyId.ItemsPerRequest);
                    EWSThrottleController.SlowModeForCalendar.MaxItemsPerFolderPerRun = AppSettings.GetAppProperty<int>(AppPropertySection.EWSCalendarSlowMode, AppPropertyId.MaxItemsPerFolderPerRun);
                }

                // IMAP sources get their own timeout, batch sizes and retry waits; no throttle
                // controller settings are loaded for them.
                if (sourceConfig as ImapConfig != null)
                {
                    ImapConfig sourceImapConfig = (ImapConfig)sourceConfig;
                    sourceImapConfig.Timeout = AppSettings.GetAppProperty<int>(AppPropertySection.IMAP, AppPropertyId.Timeout);
                    sourceImapConfig.WorkerThreadNumber = AppSettings.GetAppProperty<int>(AppPropertySection.IMAP, AppPropertyId.WorkerThreadNumber);
                    sourceImapConfig.ItemsPerRequest = AppSettings.GetAppProperty<int>(AppPropertySection.IMAP, AppPropertyId.ItemsPerRequest);

                    sourceImapConfig.ItemsMaxTotalSize = AppSettings.GetAppProperty<int>(AppPropertySection.IMAP, AppPropertyId.ItemsMaxTotalSize) * 1024 * 1024;

                    serverBusyRetryTimeInSeconds_ = AppSettings.GetAppProperty<int>(AppPropertySection.IMAP, AppPropertyId.ServerBusyRetryTimeInSeconds);
                    connectionRetryTimeInSeconds_ = AppSettings.GetAppProperty<int>(AppPropertySection.IMAP, AppPropertyId.ConnectionRetryTimeInSeconds);
                }

                // The source must exist before its thread starts, and the callbacks are attached
                // before any request is queued by the private ConnectToSource below.
                CreateSource(sourceConfig);

                StartSourceThread();

                source_.OnAddNotification = OnAddNotification;
                source_.OnReadingItemPropertiesFailed = OnReadingItemPropertiesFailed;
                source_.OnReadingItemFailed = OnReadingItemFailed;
                source_.OnSendProgressMessage = OnSendProgressMessage;
                source_.OnItemsDownloaded = OnItemsDownloaded;
                source_.OnAttachmentsDownloaded = OnAttachmentsDownloaded;

                ConnectToSource(is_run_time);
            }
            finally
            {
                State = States.Stopped;
            }
        }

        /// <summary>
        /// Records the account name and user GUID from an EWS or IMAP config; a PST source gets the
        /// fixed name 'backup', and other config types leave both empty. The single-mailbox CopyTo
        /// and UpdatePstConfigUsername use username_.
        /// </summary>
        private void ExtractUsername(BrametraConfig config)
        {
            username_ = "";
            userGuid_ = "";
            if (config as EwsConfig != null)
            {
                EwsConfig ewsConfig = (EwsConfig)config;
                username_ = ewsConfig.Username;
                userGuid_ = ewsConfig.UserGuid;
            }
            else if (config as ImapConfig != null)
            {
                ImapConfig imapConfig = (ImapConfig)config;
                username_ = imapConfig.Username;
                userGuid_ = imapConfig.UserGuid;
            }
            else if (config as PstConfig != null)
            {
                username_ = "backup";
            }
        }

        /// <summary>
        /// Sends a SourceConnectRequest until it succeeds or a terminal error occurs, after
        /// clearing the current mailbox names and the download and mailbox counters in pi_. In
        /// run-time mode a BrametraConnectionException goes to ProcessConnectionIssue, which either
        /// waits and lets the loop try again or throws BrametraNetworkOutageException once the
        /// disconnection budget is spent. Otherwise the service is closed, the error logged and
        /// rethrown.
        /// </summary>
        private void ConnectToSource(bool is_run_time = false)
        {
            currentMailboxName_ = "";
            currentSmtpAddress_ = "";

            pi_.ClearDataDownloaded();
            pi_.ClearMailboxesCouinters();

            while (true)
            {
                try
                {
                    SendProgress("Checking credentials...", true, "", false);

                    SourceConnectRequest request = new SourceConnectRequest();
                    requestQueue_.Put(request);

                    GetSourceResponse();
                }
                catch (BrametraConnectionException ex)
                {
                    if (is_run_time)
                    {
                        string connectionErrorDescription = StringUtils.ExtractConnectionErrorDescription(ex);
                        SendProgress(String.Format("{0} - {1}", Thread.CurrentThread.Name, connectionErrorDescription), true, "", false);

                        ProcessConnectionIssue(ex);
                    }
                    else
                    {
                        SendProgress(String.Format("{0} - {1}", Thread.CurrentThread.Name, StringUtils.ExtractConnectionErrorDescription(ex)), true, "", false);
                        SafeCloseDataService(source_);
                        LogError(ex);
                        // The inner exception, when present, is thrown in place of the wrapper, so
                        // the caller sees the underlying connection error.
                        throw (ex.InnerException == null ? ex : ex.InnerException);
                    }
                    continue;
                }
                catch (BrametraStopException)
                {
                    LogInfo("Backing up process was canceled.");
                    SafeCloseDataService(source_);
                    throw;
                }
                catch (BrametraException ex)
                {
                    // ErrorExistentMailbox is rethrown without closing the source or logging an
                    // error; every other BrametraException closes the source and is logged first.
                    if (ex.ErrorCode != BrametraError.ErrorExistentMailbox)
                    {
                        SafeCloseDataService(source_);
                        LogError(ex);
                    }
                    throw;
                }
                catch (Exception ex)
                {
                    SafeCloseDataService(source_);
                    LogError(ex);
                    throw;
                }

                break;
            }
        }

        /// <summary>
        /// Copies an explicit set of mailboxes: recipient types are refreshed from PowerShell (EWS
        /// only), the destination's folder-mapping options are copied onto the source config, and
        /// the source resolves the UserMailbox list into BrametraMailbox objects for the main
        /// CopyTo overload.
        /// </summary>
        public void CopyTo(BrametraConfig destConfig, CopyingProgressDelegate onSendProgress, Collection<UserMailbox> selectedMailboxes)
        {
            State = States.Running;

            OnSendProgress = onSendProgress;

            try
            {
                UpdateMailboxes(selectedMailboxes);

                source_.Config.RestoreFolderMappingOptions = destConfig.RestoreFolderMappingOptions;

                SourceFindMailboxesRequest request = new SourceFindMailboxesRequest(selectedMailboxes);
                requestQueue_.Put(request);
                SourceFindMailboxesResponse response = (SourceFindMailboxesResponse)GetSourceResponse();
                BrametraFindMailboxesResults results = response.Results;

                CopyTo(destConfig, onSendProgress, results.Mailboxes);
            }
            finally
            {
                State = States.Stopped;
            }
        }

        /// <summary>
        /// Refreshes RecipientType on the selected mailboxes, matched by SmtpAddress. Any failure,
        /// including ToDictionary throwing when two listed mailboxes share an SMTP address, is only
        /// logged and the selection keeps its previous types. Non-EWS sources are left as they are.
        /// </summary>
        private void UpdateMailboxes(Collection<UserMailbox> selectedMailboxes)
        {
            EwsConfig ewsConfig = source_.Config as EwsConfig;
            if (ewsConfig == null)
            {
                return;
            }

            try
            {
                using (ExchangePowerShellCmdletsExecutor ps_executor = new ExchangePowerShellCmdletsExecutor(logger_))
                {
                    ps_executor.OpenSession(ewsConfig);
                    Collection<UserMailbox> userMailboxes = ps_executor.GetMailboxList();
                    ps_executor.CloseSession();

                    Dictionary<string, UserMailbox> userMailboxesRecipientType = userMailboxes.ToDictionary(x => x.SmtpAddress, x => x);
                    foreach (UserMailbox mailbox in selectedMailboxes)
                    {
                        if (userMailboxesRecipientType.ContainsKey(mailbox.SmtpAddress))
                        {
                            mailbox.RecipientType = userMailboxesRecipientType[mailbox.SmtpAddress].RecipientType;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger_.LogError(ex);
            }
        }

        /// <summary>
        /// Backs up the members of groups. Security-group kinds use Microsoft Graph, and
        /// 'all_security_groups' first replaces the selection with every security group; other
        /// kinds use a PowerShell session, where 'all_groups' takes every group and
        /// 'all_groups_except' takes every group whose Identity is not selected. Any other kind
        /// uses selectedGroups as given. An empty member list adds an error notification but throws
        /// nothing.
        /// </summary>
        public void CopyTo(BrametraConfig destConfig, CopyingProgressDelegate onSendProgress, List<Group> selectedGroups)
        {
            State = States.Running;

            OnSendProgress = onSendProgress;

            try
            {
                EwsConfig ewsConfig = source_.Config as EwsConfig;
                List<UserMailbox> mailboxes = new List<UserMailbox>();
                if (MailboxesSelectionKind == "all_security_groups" || MailboxesSelectionKind == "selected_security_groups")
                {
                    GraphClient graphClient = new GraphClient(logger_, ewsConfig);
                    if (MailboxesSelectionKind == "all_security_groups")
                    {
                        selectedGroups = graphClient.GetSecurityGroups();
                    }
                    mailboxes = GetUnifiedGroupsMembers(graphClient, selectedGroups);
                }
                else
                {
                    using (ExchangePowerShellCmdletsExecutor ps_executor = new ExchangePowerShellCmdletsExecutor(logger_))
                    {
                        ps_executor.OpenSession(ewsConfig);

                        if (MailboxesSelectionKind == "all_groups" || MailboxesSelectionKind == "all_groups_except")
                        {
                            List<Group> tmpGroups = ps_executor.GetGroups();
                            if (MailboxesSelectionKind == "all_groups_except")
                            {
                                // Matching is by Identity: all groups A, B and C with selection
                                // {B} leave A and C.
                                HashSet<string> groupSet = new HashSet<string>(selectedGroups.Select(g => g.Identity));
                                tmpGroups.RemoveAll(g => groupSet.Contains(g.Identity));
                            }

                            selectedGroups = tmpGroups;
                        }

                        mailboxes = GetUnifiedGroupsMembers(ps_executor, selectedGroups);

                        ps_executor.CloseSession();
                    }
                }

                if (mailboxes.Count > 0)
                {
                    // Members are sorted by SMTP address, so the order no longer depends on group
                    // order: members z and a from one group and m from another are processed as a,
                    // m, z.
                    mailboxes = mailboxes.OrderBy(o => o.SmtpAddress).ToList(); 

                    // The switch makes DetermineMailboxesToBackup return this list unchanged; the
                    // new value stays on the instance after the call returns.
                    MailboxesSelectionKind = "selected_mailboxes";
                    CopyTo(destConfig, onSendProgress, new Collection<UserMailbox>(mailboxes));
                }
                else
                {
                    string message = "No mailboxes were in the selected groups for backup.";
                    SendProgress(message, true, "", true);
                    RunResult.Notifications.Add(new Notification(MailboxResultStatus.Error, message));
                } 

            }
            finally
            {
                State = States.Stopped;
            }
        }

        /// <summary>
        /// Flattens group members into one list, keeping the first occurrence of each SMTP address:
        /// groups A {x, y} and B {y, z} give [x, y, z]. The HashSet uses the default string
        /// comparer, so addresses differing only in case are kept as separate entries.
        /// </summary>
        private List<UserMailbox> GetUnifiedGroupsMembers(ExchangePowerShellCmdletsExecutor ps_executor, List<Group> groups)
        {
            HashSet<string> insertedSmtpAddresses = new HashSet<string>();
            List<UserMailbox> unifiedMailboxes = new List<UserMailbox>();
            
            foreach (Group group in groups)
            {
                Collection<UserMailbox> members = ps_executor.GetGroupMembers(group);
                foreach (UserMailbox member in members)
                {
                    if (!insertedSmtpAddresses.Contains(member.SmtpAddress))
                    {
                        insertedSmtpAddresses.Add(member.SmtpAddress);
                        unifiedMailboxes.Add(member);
                    }
                }
            }
             
            return unifiedMailboxes;
        }

        /// <summary>
        /// Same flattening as the PowerShell overload, with members read from Microsoft Graph.
        /// </summary>
        private List<UserMailbox> GetUnifiedGroupsMembers(GraphClient graphClient, List<Group> groups)
        {
            HashSet<string> insertedSmtpAddresses = new HashSet<string>();
            List<UserMailbox> unifiedMailboxes = new List<UserMailbox>();
            
            foreach (Group group in groups)
            {
                Collection<UserMailbox> members = graphClient.GetGroupMembers(group);
                foreach (UserMailbox member in members)
                {
                    if (!insertedSmtpAddresses.Contains(member.SmtpAddress))
                    {
                        insertedSmtpAddresses.Add(member.SmtpAddress);
                        unifiedMailboxes.Add(member);
                    }
                }
            }
            
            return unifiedMailboxes;
        }

        /// <summary>
        /// Runs the multi-mailbox backup. Public folders are copied first when enabled and count as
        /// one extra mailbox. Each mailbox is then taken from the shared queue, its result becomes
        /// the last entry of RunResult, the destination file is named after its SMTP address, and
        /// CopyTo_ copies it. One mailbox's failure is recorded and the loop moves on, except for a
        /// stop request (return), disk-full and network outage (summary saved, rethrown), a corrupt
        /// PST (handed to the rebuild manager) and any failure when exactly one mailbox was
        /// selected. If every mailbox failed, a BrametraException follows.
        /// </summary>
        public void CopyTo(BrametraConfig destConfig, CopyingProgressDelegate onSendProgress, Collection<BrametraMailbox> selectedMailboxes)
        {
            SingleFileConfig destPstConfig = destConfig as SingleFileConfig;
            // Only single-file, local file-system, EWS and IMAP destinations are accepted;
            // anything else throws NotImplementedException before any work starts.
            if (destPstConfig == null
                && (destConfig as LocalFSConfig == null)
                && (destConfig as EwsConfig == null)
                && (destConfig as ImapConfig == null)
                )
            {
                throw new NotImplementedException();
            }

            BrametraConfig sourceConfig = source_.Config;

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("------------------------------");
            sb.AppendLine("Summary");

            // destPstConfig comes from a cast to SingleFileConfig and is null for the other
            // destination types, which need no per-mailbox file path.
            DumpDirectoryListingToLogFile(destPstConfig?.FolderPath, _backupDirBeforeFilePath);

            try
            {
                string _backupDir = destPstConfig?.FolderPath;
                string destFilePath = destPstConfig?.FolderPath;
                string smtpAddress = "";

                // For kinds other than 'selected_mailboxes' this lists the tenant again, with
                // connection retries enabled.
                Collection<BrametraMailbox> mailboxesToBackup = DetermineMailboxesToBackup(selectedMailboxes);

                pi_.MailboxesCounters["total"] = mailboxesToBackup.Count;

                // With 4 mailboxes and public folders enabled the total becomes 5, so the final
                // check needs 5 failures to throw.
                if (DownloadPublicFolders)
                {
                    pi_.MailboxesCounters["total"] += 1;

                    try
                    {
                        CopyPublicFolders(destConfig, onSendProgress);
                        sb.Append(pi_.GetSummaryForFolder(pi_.Root));
                    }
                    catch (BrametraStopException)
                    {
                        // A stop while copying public folders returns without writing the summary;
                        // the finally block below still dumps the directory listing and deletes
                        // the temp directory.
                        return;
                    }
                    catch (Exception ex)
                    {
                        UpdateMailboxesCounters();
                        HandleServiceOperationFail(ex, sb);
                    }
                }

                // The loop reads from this queue, not from mailboxesToBackup, because the queue is
                // shared with PSTRebuildManager.
                _mailboxesToBackupQueue.Clear();
                foreach (BrametraMailbox mailbox in mailboxesToBackup)
                {
                    _mailboxesToBackupQueue.Put(new MailboxContext(mailbox, MailboxContext.MailboxState.Ok));
                }

                bool isRebuildingMessageShown = false;
                while (true)
                {
                    MailboxContext mailboxContext = _mailboxesToBackupQueue.Get();
                    CheckState();

                    // No entry available: while a PST rebuild runs, wait a second per pass and
                    // announce it once; if entries are present, try again at once; otherwise every
                    // queued mailbox has been handled.
                    if (mailboxContext == null)
                    {
                        if (RebuildManager.IsRebuilding())
                        {
                            if (!isRebuildingMessageShown)
                            {
                                isRebuildingMessageShown = true;
                                SendProgress("The user's backup PST file is being rebuilt. The backup will resume after this process is complete.", false, "", false);
                            }
                            Thread.Sleep(1000);
                        }
                        else if (_mailboxesToBackupQueue.Count > 0)
                        {
                            continue;
                        }
                        else
                        {
                            // all mailboxes have been processed
                            logger_.LogDebug("No files are rebuilding.");
                            break;
                        }
                    }
                    else
                    {
                        BrametraMailbox mailboxToBackup = mailboxContext.Mailbox;

                        // The path is cleared for each mailbox and set again below only when the
                        // SMTP address contains '@', so a mailbox without such an address keeps a
                        // null path.
                        destPstConfig?.FilePath = null;
                        destPstConfig?.Username = string.IsNullOrEmpty(mailboxToBackup.Name) ? mailboxToBackup.SmtpAddress : mailboxToBackup.Name;
                        // smtpAddress starts as the mailbox name passed through
                        // StringUtils.GetLastPartOf with a backslash separator, and is replaced by
                        // mailboxToBackup.SmtpAddress when that is non-empty.
                        smtpAddress = StringUtils.GetLastPartOf(mailboxToBackup.Name, new char[] { '\\' });

                        currentMailboxName_ = mailboxToBackup.Name;
                        currentSmtpAddress_ = "";

                        // currentSmtpAddress_ was just emptied, so the result is keyed by the
                        // mailbox name. _InitMailboxResult must run before the notes below, which
                        // write to RunResult.MailboxesResults.Last().
                        string currentUsername = string.IsNullOrEmpty(currentSmtpAddress_) ? currentMailboxName_ : currentSmtpAddress_;
                        _InitMailboxResult(currentUsername, mailboxToBackup.RecipientType, mailboxToBackup.UserGuid);

                        // A queue entry carrying a rebuild state gets a note in its mailbox result
                        // explaining what happened to its PST.
                        if (mailboxContext.State == MailboxContext.MailboxState.RebuildFail)
                        {
                            string message = "A corruption was found in the PST file. The PST file could not be rebuilt. The mailbox is being downloaded again.";
                            SendProgress(message, false, "", false);
                            RunResult.MailboxesResults.Last().Notifications.Add(new Notification(MailboxResultStatus.Warning, message));
                        }
                        else if (mailboxContext.State == MailboxContext.MailboxState.RebuildSuccess)
                        {
                            string message = "A corruption was found in the PST file. It was successfully rebuilt, and the backup is proceeding normally.";
                            SendProgress(message, false, "", false);
                            RunResult.MailboxesResults.Last().Notifications.Add(new Notification(MailboxResultStatus.Info, message));
                        }

                        // With Root null, UpdateMailboxesCounters counts this mailbox as failed
                        // unless CopyTo_ builds a new tree with at least one subfolder.
                        pi_.Root = null;
                        try
                        {
                            SendProgress("Loading " + (string.IsNullOrEmpty(mailboxToBackup.Name) ? mailboxToBackup.SmtpAddress : mailboxToBackup.Name) + " items.", false, "", false);
                            logger_.LogInfo(mailboxToBackup.ToString());

                            sb.AppendLine("------------------------------");

                            if (!string.IsNullOrEmpty(mailboxToBackup.SmtpAddress))
                            {
                                smtpAddress = mailboxToBackup.SmtpAddress;
                                currentSmtpAddress_ = mailboxToBackup.SmtpAddress;
                            }
                            if (!string.IsNullOrEmpty(smtpAddress)) // PublicFolders - doesn't have SMTP address
                            {
                                if (smtpAddress.Contains("@"))
                                {
                                    string prevPath = destPstConfig?.FilePath;
                                    // The file is named after the SMTP address: an address S gives
                                    // FolderPath\S followed by FileExtension.
                                    destPstConfig?.FilePath = Path.Combine(destFilePath, smtpAddress + destPstConfig.FileExtension);

                                    if (!string.IsNullOrEmpty(prevPath))
                                    {
                                        if (!Path.GetFileName(prevPath).Contains("@"))
                                        {
                                            if (File.Exists(prevPath))
                                            {
                                                if (!File.Exists(destPstConfig.FilePath))
                                                {
                                                    File.Move(prevPath, destPstConfig.FilePath);
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // A rebuild left unfinished earlier is restarted before any copying;
                            // continue leaves this mailbox for now and returns to the queue poll,
                            // which waits while the rebuild runs.
                            if (RebuildManager.HasFileToBeRebuilt(destPstConfig?.FilePath))
                            {
                                string message = "The PST Rebuild did not complete successfully last time. It will be rebuilt again now.";
                                logger_.LogDebug(message);
                                SendProgress(message, false, "", false);
                                RunResult.MailboxesResults.Last().Notifications.Add(new Notification(MailboxResultStatus.Info, message));
                                RebuildManager.RebuildPST(mailboxToBackup, destPstConfig?.FilePath);
                                continue;
                            }

                            sb.AppendFormat("Source mailbox: {0}\n\n", mailboxToBackup.SmtpAddress);
                            sb.AppendFormat("Destination path: {0}\n\n", destPstConfig?.FilePath);

                            ClearCaches();

                            // The source is pointed at this mailbox before CopyTo_ recreates the
                            // destination and runs the copy.
                            source_.SelectMailbox(mailboxToBackup);
                            CopyTo_(destConfig);

                            SendProgress(mailboxToBackup.Name + " items have been downloaded.", false, "", false);

                            sb.Append(pi_.GetSummaryForFolder(pi_.Root));
                        }
                        catch (BrametraStopException)
                        {
                            return;
                        }
                        catch (BrametraDiskIsFullException)
                        {
                            // Disk-full and network outage end the whole run: the mailbox is
                            // counted, the partial summary is written to the log and the exception
                            // goes to the caller.
                            UpdateMailboxesCounters();
                            summary_ = sb.ToString();
                            logger_.AddTextToLog(summary_);

                            throw;
                        }
                        catch (BrametraNetworkOutageException)
                        {
                            UpdateMailboxesCounters();
                            summary_ = sb.ToString();
                            logger_.AddTextToLog(summary_);

                            throw;
                        }
                        catch (BrametraInvalidPSTException ex)
                        {
                            // A corrupt destination PST is not counted; the mailbox and its file
                            // go to the rebuild manager, and the queue poll waits for the rebuild
                            // to finish.
                            logger_.LogWarning(ex.ToString());

                            string message = "The user's PST is corrupt and will be rebuilt.";
                            SendProgress(message, false, "", false);
                            RebuildManager.RebuildPST(mailboxToBackup, destPstConfig?.FilePath);
                        }
                        catch (Exception ex)
                        {
                            // The warning is added only when it differs from the mailbox's last
                            // notification, so an error Copy already recorded with the same
                            // message is not duplicated.
                            string message = ex.Message;
                            List<Notification> notifications = RunResult.MailboxesResults.Last().Notifications;
                            if (notifications.Count == 0 || notifications.Last().Message != message)
                            {
                                logger_.LogWarning(ex.ToString());
                                notifications.Add(new Notification(MailboxResultStatus.Warning, message));
                            }
                            UpdateMailboxesCounters();
                            HandleServiceOperationFail(ex, sb);
                            // With a single mailbox selected, its failure fails the run; with
                            // more, the loop reports it and carries on.
                            if (mailboxesToBackup.Count == 1) throw;

                            SendProgress(ex.Message, false, "", false);
                        }
                    }
                }

                // Example: total 3 with 3 failed throws 'All mailboxes failed.'; total 0 with 0
                // failed means nothing was selected and is reported as no mailboxes found.
                if (pi_.MailboxesCounters["failed"] == pi_.MailboxesCounters["total"])
                {
                    if (pi_.MailboxesCounters["total"] == 0)
                    {
                        RunResult.Notifications.Add(new Notification(MailboxResultStatus.Error, "No mailboxes were found for backup."));
                        throw new BrametraException("No mailboxes were found for backup.");
                    }

                    throw new BrametraException("All mailboxes failed.");
                }

                if (throlledMailboxCount_ > 0)
                {
                    string message = "One or more mailboxes are throttled and skipped on this backup. The backup will continue on the next run.";
                    RunResult.Notifications.Add(new Notification(MailboxResultStatus.Warning, message));
                }
            }
            finally
            {
                // Runs on every exit, including the stop returns above, so the after-listing and
                // temp-directory cleanup happen whatever the outcome.
                DumpDirectoryListingToLogFile(destPstConfig?.FolderPath, _backupDirAfterFilePath);
                FileUtils.DeleteTempDir();
            }

            summary_ = sb.ToString();
            logger_.AddTextToLog(summary_);
        }

        /// <summary>
        /// Resolves the selection kind: 'selected_mailboxes' returns the input unchanged;
        /// 'all_mailboxes' returns every mailbox the source finds; any other kind returns every
        /// found mailbox whose SMTP address is not in the selection. The tenant list is read with
        /// connection retries and without groups.
        /// </summary>
        private Collection<BrametraMailbox> DetermineMailboxesToBackup(Collection<BrametraMailbox> selectedMailboxes)
        {
            if (MailboxesSelectionKind == "selected_mailboxes")
            {
                return selectedMailboxes;
            }

            Collection<UserMailbox> allMailboxes;
            List<Group> allDistributionGroupList, allSecurityGroupList;
            GetMailboxesAndGroups(true, out allMailboxes, false, out allDistributionGroupList, false, out allSecurityGroupList);

            SourceFindMailboxesRequest request = new SourceFindMailboxesRequest(allMailboxes);
            requestQueue_.Put(request);
            SourceFindMailboxesResponse response = (SourceFindMailboxesResponse)GetSourceResponse();
            BrametraFindMailboxesResults allResults = response.Results;

            if (MailboxesSelectionKind == "all_mailboxes")
            {
                return allResults.Mailboxes;
            }

            HashSet<string> selectedMailboxesSet = new HashSet<string>(selectedMailboxes.Select(mb => mb.SmtpAddress));
            Collection<BrametraMailbox> allExceptSelectedMailboxes = new Collection<BrametraMailbox>();
            foreach (BrametraMailbox mailbox in allResults.Mailboxes)
            {
                if (!selectedMailboxesSet.Contains(mailbox.SmtpAddress))
                {
                    allExceptSelectedMailboxes.Add(mailbox);
                }
            }

            return allExceptSelectedMailboxes;
        }

        /// <summary>
        /// A mailbox counts as processed if its progress tree received at least one subfolder
        /// before the failure, otherwise as failed; a failure during the first folder listing
        /// leaves Root without subfolders and increments 'failed'.
        /// </summary>
        private void UpdateMailboxesCounters()
        {
            if (pi_.Root != null && pi_.Root.SubFolders.Count > 0) // download one or several folders
            {
                pi_.MailboxesCounters["processed"]++;
            }
            else
            {
                pi_.MailboxesCounters["failed"]++;
            }
        }

        /// <summary>
        /// Turns two known Exchange error texts into readable summary lines. The exception and its
        /// inner chain are walked; for the first ServiceResponseException whose message contains a
        /// known text, the mailbox root is marked Processed, the mapped text is appended to the
        /// summary and reported, and the walk stops. An exception with no match changes nothing.
        /// </summary>
        internal void HandleServiceOperationFail(Exception ex, StringBuilder sb)
        {
            Dictionary<string, string> errorMessages = new Dictionary<string, string>();
            errorMessages.Add("The specified object was not found in the store.", "You do not have permission to access the object in the Exchange store.");
            errorMessages.Add("The SMTP address has no mailbox associated with it.", "The SMTP address has no mailbox associated with it.");

            Exception exc = ex;
            while (exc != null)
            {
                if (exc is ServiceResponseException)
                {
                    foreach (var keyValue in errorMessages)
                    {
                        // PublicFolders don't have mailbox
                        if (exc.Message.Contains(keyValue.Key))
                        {
                            pi_.Root.State = FolderProgressState.Processed;
                            string processedMessage = keyValue.Value;
                            sb.Append(processedMessage);

                            SendProgress(processedMessage, false, "", false);

                            return;
                        }
                    }
                }
                exc = exc.InnerException;
            }
        }

        /// <summary>
        /// Copies the single mailbox of the connected account. A PST source is restored through
        /// CopyFromPST; otherwise credentials are checked, a PST destination gets the account name,
        /// and CopyTo_ runs in a loop that first waits out PST rebuilds and retries after a
        /// corrupt-PST error. Public folders follow the mailbox. A stop request returns without
        /// writing the summary.
        /// </summary>
        public void CopyTo(BrametraConfig destConfig, CopyingProgressDelegate onSendProgress)
        {
            State = States.Running;

            OnSendProgress = onSendProgress;
            // The account name is used as the SMTP address here; with currentMailboxName_ empty,
            // GetFullAccessForSource returns without requesting access.
            currentSmtpAddress_ = username_;

            try
            {
                // The destination's mapping options are copied to the source config before either
                // side is used.
                source_.Config.RestoreFolderMappingOptions = destConfig.RestoreFolderMappingOptions;

                PstConfig pstConfig = source_.Config as PstConfig;
                if (pstConfig != null)
                {

                    // A PST source can only be restored to EWS, PST or local file-system
                    // destinations.
                    if (destConfig as EwsConfig != null || destConfig as PstConfig != null || destConfig as LocalFSConfig != null)
                    {
                        CopyFromPST(destConfig);
                    }
                    else
                    {
                        throw new NotImplementedException();
                    }
                }
                else
                {
                    _InitMailboxResult(currentSmtpAddress_, "UserMailbox", userGuid_);

                    // Missing credentials fail the run before any destination is created.
                    CheckIfUsernameAndPasswordValid();
                    UpdatePstConfigUsername(destConfig);

                    pi_.ClearDataDownloaded();

                    try
                    {
                        pstConfig = destConfig as PstConfig;
                        DumpDirectoryListingToLogFile(pstConfig?.FolderPath, _backupDirBeforeFilePath);

                        while (true)
                        {
                            try
                            {
                                CheckState();

                                // While a rebuild runs, the loop waits a second per pass and calls
                                // CheckState on each pass.
                                if (RebuildManager.IsRebuilding())
                                {
                                    Thread.Sleep(1000);
                                    continue;
                                }

                                // pstConfig is null for non-PST destinations, so an empty path is
                                // passed.
                                if (RebuildManager.HasFileToBeRebuilt(pstConfig != null ? pstConfig.FilePath : ""))
                                {
                                    string message = "The PST Rebuild did not complete successfully last time. It will be rebuilt again now.";
                                    logger_.LogDebug(message);
                                    SendProgress(message, false, "", false);
                                    RunResult.MailboxesResults.Last().Notifications.Add(new Notification(MailboxResultStatus.Info, message));
                                    RebuildManager.RebuildPST(null, pstConfig.FilePath);
                                }
                                else
                                {
                                    // A queue entry here only adds rebuild-state notes; CopyTo_
                                    // runs whether or not one was present.
                                    MailboxContext mailboxContext = _mailboxesToBackupQueue.Get();
                                    if (mailboxContext != null)
                                    {
                                        if (mailboxContext.State == MailboxContext.MailboxState.RebuildFail)
                                        {
                                            string message = "A corruption was found in the PST file. The PST file could not be rebuilt. The mailbox is being downloaded again.";
                                            SendProgress(message, false, "", false);
                                            RunResult.MailboxesResults.Last().Notifications.Add(new Notification(MailboxResultStatus.Warning, message));
                                        }
                                        else if (mailboxContext.State == MailboxContext.MailboxState.RebuildSuccess)
                                        {
                                            string message = "A corruption was found in the PST file. It was successfully rebuilt, and the backup is proceeding normally.";
                                            SendProgress(message, false, "", false);
                                            RunResult.MailboxesResults.Last().Notifications.Add(new Notification(MailboxResultStatus.Info, message));
                                        }
                                    }

                                    CopyTo_(destConfig);
                                    break;
                                }

                            }
                            catch (BrametraInvalidPSTException)
                            {
                                // The corrupt file goes to the rebuild manager and the loop
                                // repeats, waiting for the rebuild before trying the copy again.
                                string message = "The PST file is corrupted. It is being rebuilt. The backup will resume.";
                                SendProgress(message, false, "", false);

                                RebuildManager.RebuildPST(null, pstConfig.FilePath);

                                Thread.Sleep(1000);
                            }
                        }

                        // Public folders are copied after the mailbox; CopyPublicFolders returns
                        // at once when DownloadPublicFolders is off.
                        CopyPublicFolders(destConfig, onSendProgress);

                        SendProgress(string.Format("Completed mailbox {0}", username_), false, "", false);
                    }
                    catch (BrametraStopException)
                    {
                        return;
                    }
                    finally
                    {
                        DumpDirectoryListingToLogFile(pstConfig?.FolderPath, _backupDirAfterFilePath);
                        FileUtils.DeleteTempDir();
                    }

                    summary_ = pi_.GetSummary();
                    logger_.AddTextToLog(summary_);
                }
            }
            finally
            {
                State = States.Stopped;
            }
        }

        /// <summary>
        /// Restores PST files. When no targets are configured, one is derived: to EWS, the PST (its
        /// file path, or its network path when that is empty) goes to the account's own mailbox; to
        /// a PST, the target is the destination's file name; to XML, the source's file name. Each
        /// target is copied in turn by repointing the source FilePath. Unlike the mailbox backup
        /// loop, any failure other than a stop ends the whole restore.
        /// </summary>
        private void CopyFromPST(BrametraConfig destConfig)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("------------------------------");
            sb.AppendLine("Summary");

            PstConfig sourcePstConfig = source_.Config as PstConfig;
            EwsConfig ewsConfig = destConfig as EwsConfig;
            PstConfig destPstConfig = destConfig as PstConfig;
            XmlConfig xmlConfig = destConfig as XmlConfig;

            if (destPstConfig != null)
            {
                destPstConfig.DeleteTempAttachmentFiles = false;
            }

            // A derived target is added to the source config and stays there for later runs of
            // this instance.
            if (sourcePstConfig.TargetMailboxes.Count == 0)
            {
                if (ewsConfig != null)
                {
                    sourcePstConfig.TargetMailboxes.Add(new TargetMailbox(!string.IsNullOrEmpty(sourcePstConfig.FilePath) ? sourcePstConfig.FilePath : sourcePstConfig.NetworkPath, ewsConfig.Username));
                }
                else if (destPstConfig != null)
                {
                    string destPstFileName = new FileInfo(destPstConfig.FilePath).Name;
                    sourcePstConfig.TargetMailboxes.Add(new TargetMailbox(sourcePstConfig.FilePath, destPstFileName));
                }
                else if (xmlConfig != null)
                {
                    string outFileName = new FileInfo(sourcePstConfig.FilePath).Name;
                    sourcePstConfig.TargetMailboxes.Add(new TargetMailbox(sourcePstConfig.FilePath, outFileName));
                }
            }

            pi_.MailboxesCounters["total"] = sourcePstConfig.TargetMailboxes.Count;

            foreach (TargetMailbox targetMailbox in sourcePstConfig.TargetMailboxes)
            {
                // The PST file name serves as the mailbox name, so progress lines and failed-item
                // reports show the file being restored.
                currentMailboxName_ = Path.GetFileName(targetMailbox.PstFilePath);
                currentSmtpAddress_ = "";
                pi_.Root = null;
                SendProgress("Loading " + currentMailboxName_ + " items.", false, "", false);

                sb.AppendLine("------------------------------");

                sourcePstConfig.FilePath = targetMailbox.PstFilePath;
                sb.AppendFormat("Source path: {0}\n\n", targetMailbox.PstFilePath);
                sb.AppendFormat("Destination mailbox: {0}\n\n", targetMailbox.Mailbox);

                try
                {
                    ClearCaches();
                    if (ewsConfig != null)
                    {
                        // The EWS destination is redirected to this target's mailbox;
                        // GetFullAccessForDest in Copy then requests access to it when it differs
                        // from the account.
                        ewsConfig.TargetMailbox = targetMailbox.Mailbox;
                    }

                    _InitMailboxResult(currentMailboxName_, "UserMailbox");
                    CopyTo_(destConfig);

                    SendProgress(targetMailbox.Mailbox + " items have been copied.", false, "", false);

                    sb.Append(pi_.GetSummaryForFolder(pi_.Root));
                }
                catch (BrametraStopException)
                {
                    return;
                }
                catch (BrametraDiskIsFullException)
                {
                    UpdateMailboxesCounters();
                    summary_ = sb.ToString();
                    logger_.AddTextToLog(summary_);

                    throw;
                }
                catch (BrametraNetworkOutageException)
                {
                    UpdateMailboxesCounters();
                    summary_ = sb.ToString();
                    logger_.AddTextToLog(summary_);

                    throw;
                }
                catch (Exception ex)
                {
                    UpdateMailboxesCounters();
                    // The missing-mailbox server error is reported as a mailbox that does not
                    // exist, named after the PST file when known.
                    if (ex.Message.Contains("The SMTP address has no mailbox associated with it."))
                    {
                        // PublicFolders don't have mailbox
                        if (String.IsNullOrEmpty(currentMailboxName_)) throw new BrametraException("The mailbox does not exist");
                        else throw new BrametraException(String.Format("The mailbox {0} does not exist", currentMailboxName_));
                    }

                    throw;
                }
                finally
                {
                    FileUtils.DeleteTempDir();
                }
            }

            // Failures rethrow above, so with no targets both counters are 0 and this throws.
            if (pi_.MailboxesCounters["failed"] == pi_.MailboxesCounters["total"])
            {
                throw new BrametraException("All mailboxes failed.");
            }

            if (throlledMailboxCount_ > 0)
            {
                string message = "One or more mailboxes are throttled and skipped on this backup. The backup will continue on the next run.";
                RunResult.Notifications.Add(new Notification(MailboxResultStatus.Warning, message));
            }

            summary_ = sb.ToString();
            logger_.AddTextToLog(summary_);
        }

        /// <summary>
        /// Rejects runs that cannot authenticate: EWS needs a username and password unless both the
        /// OAuth access and refresh tokens are set; IMAP always needs a username and needs a
        /// password only with 'Normal' authentication.
        /// </summary>
        private void CheckIfUsernameAndPasswordValid()
        {
            EwsConfig ewsConfig = source_.Config as EwsConfig;
            if (ewsConfig != null)
            {
                if (string.IsNullOrEmpty(ewsConfig.ewsOAuth2Credentials.AccessToken) || string.IsNullOrEmpty(ewsConfig.ewsOAuth2Credentials.RefreshToken))
                {
                    if (string.IsNullOrEmpty(ewsConfig.Username) || string.IsNullOrEmpty(ewsConfig.Password))
                    {
                        throw new BrametraInvalidUsernameOrPasswordException("Invalid username or password. Please check your login/password.");
                    }
                }
            }

            ImapConfig imapConfig = source_.Config as ImapConfig;
            if (imapConfig != null)
            {
                if (string.IsNullOrEmpty(imapConfig.Username) || (imapConfig.Authentication == "Normal" && string.IsNullOrEmpty(imapConfig.Password)))
                {
                    throw new BrametraInvalidUsernameOrPasswordException("Invalid username or password. Please check your login/password.");
                }
            }
        }

        /// <summary>
        /// Creates a fresh destination for the mailbox, gives it the source's search filter and the
        /// save and progress callbacks, then copies the main and archive mailboxes.
        /// </summary>
        public void CopyTo_(BrametraConfig destConfig)
        {
            CreateDest(destConfig, pi_);

            dest_.Config.SimpleSearchFilter = source_.Config.SimpleSearchFilter;
            dest_.OnItemSaved = OnItemSaved;
            dest_.OnSavingItemFailed = OnSavingItemFailed;
            dest_.OnSendProgressMessage = OnSendProgressMessage;

            CopyMainMailbox();
        }

        private void UpdatePstConfigUsername(BrametraConfig config)
        {
            PstConfig pstConfig = config as PstConfig;
            if (pstConfig != null)
            {
                pstConfig.Username = username_;
            }
        }

        /// <summary>
        /// Maps the two flags to the EWS download mode: main only gives DownloadMainMailbox, main
        /// plus archive gives DownloadBothMaiboxes, archive only gives DownloadArchiveMailbox. With
        /// neither set nothing is copied and nothing is counted. A PST destination's StorageName is
        /// cleared first, and a successful copy increments the processed counter.
        /// </summary>
        private void CopyMainMailbox()
        {
            if (!DownloadMainMailbox && !DownloadArchiveMailbox) return;

            PstConfig pstConfig = dest_.Config as PstConfig;
            if (pstConfig != null)
            {
                pstConfig.StorageName = "";
            }

            EwsConfig ewsConfig = source_.Config as EwsConfig;
            if (ewsConfig != null)
            {
                if (DownloadMainMailbox)
                {
                    ewsConfig.DownloadMode = EwsConfig.DownloadModes.DownloadMainMailbox;
                    if (DownloadArchiveMailbox)
                    {
                        ewsConfig.DownloadMode = EwsConfig.DownloadModes.DownloadBothMaiboxes;
                    }
                }
                else
                {
                    ewsConfig.DownloadMode = EwsConfig.DownloadModes.DownloadArchiveMailbox;
                }
            }

            ResetProgressInformationRoot();
            GetFullAccessForSource(ewsConfig);
            Copy();
            pi_.MailboxesCounters["processed"]++;
        }

        /// <summary>
        /// Makes the named mailbox's result the last entry of RunResult.MailboxesResults, adding it
        /// if missing or moving it to the end if present. Much of this class writes to
        /// MailboxesResults.Last(), so this must run before any per-mailbox note or counter; a
        /// mailbox handled twice keeps a single entry.
        /// </summary>
        private void _InitMailboxResult(string mailboxName, string recipientType, string userGuid = "")
        {
            MailboxResult mailboxResult = RunResult.MailboxesResults.Find(x => x.MailboxName == mailboxName);
            if (mailboxResult == null)
            {
                RunResult.MailboxesResults.Add(new MailboxResult(mailboxName, recipientType, userGuid));
            }
            else
            {
                RunResult.MailboxesResults.Remove(mailboxResult);
                RunResult.MailboxesResults.Add(mailboxResult);
            }
        }

        /// <summary>
        /// Resets pi_'s root and names it after the current mailbox, or after the account when no
        /// mailbox name is set, as in single-mailbox runs.
        /// </summary>
        private void ResetProgressInformationRoot()
        {
            pi_.ResetRoot();
            if (String.IsNullOrEmpty(currentMailboxName_)) pi_.Root.DisplayName = username_;
            else pi_.Root.DisplayName = currentMailboxName_;
        }

        private void GetFullAccessForSource(EwsConfig ewsConfig)
        {
            // Full access for source mailbox can done when we use foreign mailboxes
            if (ewsConfig == null || String.IsNullOrEmpty(currentMailboxName_) || ewsConfig.Username.ToLower() == currentSmtpAddress_.ToLower())
            {
                return;
            }

            // Access is requested for the SMTP address when known, otherwise for the mailbox name;
            // the check above compares account and address after ToLower, so case is ignored.
            GetFullAccess(ewsConfig, String.IsNullOrEmpty(currentSmtpAddress_) ? currentMailboxName_ : currentSmtpAddress_);
        }

        /// <summary>
        /// Grants the connecting account full access to a mailbox through a PowerShell session. A
        /// failure is only reported as progress and the copy goes on.
        /// </summary>
        private void GetFullAccess(EwsConfig config, string mailbox)
        {
            try
            {
                using (ExchangePowerShellCmdletsExecutor ps_executor = new ExchangePowerShellCmdletsExecutor(logger_))
                {

                    ps_executor.OpenSession(config);
                    ps_executor.GetFullAccess(mailbox);
                    ps_executor.CloseSession();
                }
            }
            catch (Exception ex)
            {
                SendProgress(ex.Message, false, "", false);
            }
        }

        private void GetFullAccessForDest()
        {
            EwsConfig ewsConfig = dest_.Config as EwsConfig;
            // Full access grant for dest mailbox is needed if the source mailbox and the dest mailbox is different
            if (ewsConfig == null || String.IsNullOrEmpty(ewsConfig.TargetMailbox))
            {
                return;
            }

            // Account and target names are compared here with case counting, unlike
            // GetFullAccessForSource.
            if (ewsConfig.Username != ewsConfig.TargetMailbox)
            {
                GetFullAccess(ewsConfig, ewsConfig.TargetMailbox);
            }
        }

        /// <summary>
        /// Copies the public folder tree into its own output: a PST destination writes to
        /// PublicFoldersPath, and a CSV destination to a 'Public folders' file. Only EWS sources
        /// are handled; others return after the destination was created. The sync API is off during
        /// the copy and set back in finally. Server error codes 307 or 249 are recorded as 'no
        /// public folders found' and counted, without failing the run.
        /// </summary>
        private void CopyPublicFolders(BrametraConfig destConfig, CopyingProgressDelegate onSendProgress)
        {
            if (!DownloadPublicFolders) return;

            CreateDest(destConfig, pi_);

            dest_.OnItemSaved = OnItemSaved;
            dest_.OnSavingItemFailed = OnSavingItemFailed;

            EwsConfig ewsConfigSource = source_.Config as EwsConfig;
            if (ewsConfigSource == null) return;

            PstConfig pstConfigDest = dest_.Config as PstConfig;

            if (pstConfigDest != null)
            {
                if (string.IsNullOrEmpty(pstConfigDest.PublicFoldersPath))
                {
                    // Without a folder path there is nowhere for the default 'Public folders.pst',
                    // so public folders are not copied.
                    if (string.IsNullOrEmpty(pstConfigDest.FolderPath)) return;

                    pstConfigDest.PublicFoldersPath = Path.Combine(pstConfigDest.FolderPath, "Public folders.pst");
                }

                pstConfigDest.FilePath = pstConfigDest.PublicFoldersPath;
                pstConfigDest.StorageName = "Public folders";
            }

            CsvConfig csvConfigDest = dest_.Config as CsvConfig;
            if (csvConfigDest != null)
            {
                // The CSV file is FolderPath joined with 'Public folders' plus FileExtension, and
                // the same text becomes Username.
                csvConfigDest.FilePath = Path.Combine(csvConfigDest.FolderPath, "Public folders" + csvConfigDest.FileExtension);
                csvConfigDest.Username = "Public folders";
            }

            // Public folders are read in main-mailbox mode whatever the archive flags say, and no
            // user mailbox is selected on the source.
            ewsConfigSource.DownloadMode = EwsConfig.DownloadModes.DownloadMainMailbox;

            SendProgress("Downloading Public folders.", false, "", false);
            source_.SelectMailbox(null);

            try
            {
                // The root name appears in Copy's first 'Opening source' message; the result entry
                // is registered first so notes from Copy land on it.
                pi_.MakeNewAttempt();
                pi_.Root.DisplayName = "Public folders";
                _InitMailboxResult("Public folders", "PublicFolderMailbox");

                ((EwsDataService)source_).UseSyncAPI = false;
                // Copy(true) starts from the public-folders root instead of the mailbox root.
                Copy(true);

                pi_.MailboxesCounters["processed"]++;

                SendProgress("Public folders have been downloaded.", false, "", false);
            }
            catch (BrametraException exc)
            {
                // Only a BrametraException wrapping a ServiceResponseException with code 307 or
                // 249 is treated as having no public folders; anything else propagates.
                if (exc.InnerException == null)
                {
                    throw;
                }

                ServiceResponseException serviceResponseExc = exc.InnerException as ServiceResponseException;
                if (serviceResponseExc == null || (int)serviceResponseExc.ErrorCode != 307 && (int)serviceResponseExc.ErrorCode != 249)
                {
                    throw;
                }

                RunResult.MailboxesResults.Last().Notifications.Add(new Notification(MailboxResultStatus.Error, "No public folders have been found."));

                UpdateMailboxesCounters();

                pi_.Root.State = FolderProgressState.Processed;

                SendProgress("No public folders have been found.", false, "", false);
            }
            finally
            {
                ((EwsDataService)source_).UseSyncAPI = true;
            }
        }

        /// <summary>
        /// Copies the selected mailbox, or public folders, with retries. Each attempt opens the
        /// source, probes the root folder, opens the destination, clears it once if configured,
        /// builds the progress tree on the first attempt only and runs ImportFolder from the root.
        /// Because the tree and its Processed states survive between attempts, a retry skips
        /// finished folders. Connection errors go to ProcessConnectionIssue, which waits or throws
        /// BrametraNetworkOutageException; on every exit both services are closed and the elapsed
        /// seconds are added to the mailbox's Duration.
        /// </summary>
        private void Copy(bool downloadPublicFolders = false)
        {
            folderTreeBuilt_ = false;
            skippedFolderCount_ = 0;
            // Throttle state is reset per mailbox, and skippedFolderCount_ above gives each
            // mailbox its own budget of skipped folders.
            EWSThrottleController.ResetParametersForMailbox();

            // stopwatch for time calculation
            Stopwatch sw = new Stopwatch();
            sw.Start();
            try
            {
                while (true)
                {
                    try
                    {
                        SendProgress(String.Format("Opening source {0}", pi_.Root.DisplayName), true, "", false);

                        SourceOpenRequest sourceOpenRequest = new SourceOpenRequest();
                        requestQueue_.Put(sourceOpenRequest);

                        GetSourceResponse(); // dependency here
                        CheckState();
                        numberOfReconnectionAttempts_ = 0;

                        // The starting folder is the mailbox root, or the public-folders root when
                        // downloadPublicFolders is set.
                        BrametraMailbox sourceMailbox = source_.OpenMailbox();
                        BrametraFolder sourceFolder = sourceMailbox.GetRootFolder();
                        if (downloadPublicFolders)
                        {
                            sourceFolder = sourceMailbox.GetPublicFoldersRoot();
                        }

                        // A one-folder probe; code 249 turns into
                        // BrametraMailboxAccessDeniedException before any destination work.
                        ConnectToRootFolder(sourceFolder);

                        // Access to a different target mailbox is requested before the destination
                        // is opened.
                        GetFullAccessForDest();

                        SendProgress("Opening destination...", true, "", false);
                        // When Open returns false nothing is imported and the attempt returns
                        // normally.
                        if (dest_.Open())
                        {
                            BrametraMailbox destMailbox = dest_.OpenMailbox();
                            BrametraFolder destFolder = destMailbox.GetRootFolder();

                            if (dest_.Config.ClearDestination)
                            {
                                SendProgress("Clearing destination...", true, "", false);
                                dest_.Clear(destFolder.Id);
                                // The flag is turned off after clearing, so a retry does not wipe
                                // items already copied in this run.
                                dest_.Config.ClearDestination = false;
                            }

                            if (!folderTreeBuilt_)
                            {
                                ResetProgressInformationRoot(); // will be called multiple times, we need to call it initially only
                                SendProgress("Scanning folders.", true, "", false);
                                try
                                {
                                    // A server-busy error is logged and rethrown; the
                                    // BrametraConnectionException handler below then waits the
                                    // server-busy time before the next attempt.
                                    _BuildSourceFolderTree(sourceFolder.Id, pi_.Root);
                                }
                                catch (BrametraServerBusyException)
                                {
                                    LogInfo("ServerBusyException occured on main thread while building folder tree.");
                                    throw;
                                }
                                folderTreeBuilt_ = true;
                            }

                            _currentProcessingFolderList.Clear();
                            ImportFolder(sourceFolder, destFolder.Id, pi_.Root);
                        }
                        return;
                    }
                    catch (BrametraInvalidUsernameOrPasswordException ex)
                    {
                        RunResult.MailboxesResults.Last().Notifications.Add(new Notification(MailboxResultStatus.Error, "Invalid username or password."));

                        logger_.LogError(ex);
                        throw ex;
                    }
                    catch (BrametraProcessingFolderException ex)
                    {
                        // A folder could not be processed: the current folder is marked Processed
                        // so the next attempt skips it, the skip is noted, and past 3 skips the
                        // mailbox is abandoned. Example: the fourth skip makes skippedFolderCount_
                        // 4 and throws BrametraAttemptLimitReachedForMailbox.
                        logger_.LogError(ex);

                        currentProcessingFpi_.State = FolderProgressState.Processed;
                        EWSThrottleController.ProcessFolderComplete();

                        string message = "";
                        // A cloud source means a backup and anything else a restore, which only
                        // changes the wording.
                        if (source_.IsCloudEndpoint)
                        {
                            message = string.Format("The folder {0} is temporarily unavailable. Skipping this folder - the backup will continue on the next run.", currentProcessingFpi_.DisplayName);
                        }
                        else
                        {
                            message = string.Format("The destination folder is temporarily unavailable. Skipping this folder - the restore will continue on the next run.");
                        }
                        RunResult.MailboxesResults.Last().Notifications.Add(new Notification(MailboxResultStatus.Info, message));
                        SendProgress(message, true, "", false);

                        skippedFolderCount_++;
                        if (skippedFolderCount_ > 3)
                        {
                            throw new BrametraAttemptLimitReachedForMailbox();
                        }

                        ProcessConnectionIssue(ex);
                    }
                    catch (BrametraConnectionException ex)
                    {
                        // The throttle controller decides whether this failure exhausts the
                        // folder's retries. If so it throws BrametraAttemptLimitReachedForFolder
                        // carrying the folder's progress node, which is marked Processed and noted
                        // as Info when some items were saved or Warning when none were, and the
                        // mailbox is flagged as throttled. Either way ProcessConnectionIssue then
                        // waits or gives up.
                        try
                        {
                            EWSThrottleController.ProcessConnectionException(ex);

                            string connectionErrorDescription = StringUtils.ExtractConnectionErrorDescription(ex);
                            SendProgress(String.Format("{0} - {1}", Thread.CurrentThread.Name, connectionErrorDescription), true, "", false);
                        }
                        catch (BrametraAttemptLimitReachedForFolder ex0)
                        {
                            ex0.fpi.State = FolderProgressState.Processed;
                            EWSThrottleController.ProcessFolderComplete();

                            string message = "";
                            if (ex0.fpi.SavedItemCount > 0)
                            {
                                message = string.Format("The mailbox is throttled on folder '{0}'. Skipping this folder - the backup will continue on the next run.", ex0.fpi.DisplayName);
                                RunResult.MailboxesResults.Last().Notifications.Add(new Notification(MailboxResultStatus.Info, message));
                            }
                            else
                            {
                                message = string.Format("The mailbox is throttled on folder '{0}', and no items could be downloaded. Skipping this folder - the backup will continue on the next run.", ex0.fpi.DisplayName);
                                RunResult.MailboxesResults.Last().Notifications.Add(new Notification(MailboxResultStatus.Warning, message));
                            }

                            RunResult.MailboxesResults.Last().Throttled = true;

                            SendProgress(message, true, "", false);
                        }

                        ProcessConnectionIssue(ex);
                    }
                }
            }
            catch (BrametraStopException)
            {
                // Any folder left InProcess is marked Processed, the progress line is cleared, and
                // the stop propagates.
                LogInfo("Backing up process was canceled.");
                ResetFolderProcessingState(pi_.Root);
                SendProgress("", false, "", false);
                throw;
            }
            catch (BrametraMailboxAccessDeniedException ex0)
            {
                // Access denied counts toward the throttled-mailbox warning and fails this
                // mailbox.
                throlledMailboxCount_++;
                RunResult.MailboxesResults.Last().Notifications.Add(new Notification(MailboxResultStatus.Warning, ex0.Message));
                ResetFolderProcessingState(pi_.Root);
                SendProgress("", false, "", false); // restore previous message
                LogError(ex0);
                throw;
            }
            catch (BrametraAttemptLimitReachedForMailbox ex0)
            {
                string message = "";

                if (source_.IsCloudEndpoint)
                {
                    message = "The mailbox is throttled and the maximum number of retry attempts was reached. Skipping this mailbox. The backup will continue when the next backup runs.";
                    RunResult.MailboxesResults.Last().Throttled = true;
                }
                else
                {
                    message = "The mailbox is throttled and the maximum number of retry attempts was reached. Skipping this mailbox. The restore will continue when the next restore runs.";
                }

                RunResult.MailboxesResults.Last().Notifications.Add(new Notification(MailboxResultStatus.Info, message));
                ResetFolderProcessingState(pi_.Root);
                SendProgress(message, false, "", false);
                LogError(ex0);

                return; // don't throw - otherwise current report can't be saved to the Job history
            }
            catch (Exception ex)
            {
                // A corrupt PST with a PST destination is rethrown untouched so the caller can
                // hand it to the rebuild manager. Otherwise outage and disk-full messages are
                // recorded at run level and other messages on the mailbox, and the exception
                // propagates.
                if (ex is BrametraInvalidPSTException && dest_.Config is PstConfig) // both sides is pst
                {
                    throw;
                }

                string message = ex.Message;
                if (!String.IsNullOrEmpty(message))
                {
                    if (ex is BrametraNetworkOutageException || ex is BrametraDiskIsFullException)
                    {
                        RunResult.Notifications.Add(new Notification(MailboxResultStatus.Error, message));
                    }
                    else
                    {
                        RunResult.MailboxesResults.Last().Notifications.Add(new Notification(MailboxResultStatus.Error, message));
                    }
                }
                ResetFolderProcessingState(pi_.Root);
                SendProgress("", false, "", false); // restore previous message
                LogError(ex);
                throw;
            }
            finally
            {
                LogInfo("Closing destination.");
                SafeCloseDataService(dest_);
                LogInfo("Destination has been closed.");

                LogInfo("Closing source.");
                SafeCloseDataService(source_);
                LogInfo("Source has been closed.");

                // calculate Duration
                sw.Stop();
                // Duration adds up across calls for the same result; Convert.ToInt64 rounds, so
                // 95.6 seconds adds 96.
                RunResult.MailboxesResults.Last().Duration += Convert.ToInt64(sw.Elapsed.TotalSeconds);
            }
        }

        private void ConnectToRootFolder(BrametraFolder sourceFolder)
        {
            // Make a dummy search request, to connect to Exchange Server and validate our credentials.
            // This step is also needed when we use foreign mailboxes
            try
            {
                BrametraFolderView view = new BrametraFolderView(1);
                SourceFindFoldersRequest findFolderRequest = new SourceFindFoldersRequest(sourceFolder.Id, view);
                requestQueue_.Put(findFolderRequest);
                GetSourceResponse(); // dependency here
            }
            catch (BrametraException ex)
            {
                // Code 249 becomes an access-denied exception, which Copy counts toward the
                // throttled-mailbox warning; other errors propagate unchanged.
                if (ex.InnerException is ServiceResponseException && (int)((ServiceResponseException)ex.InnerException).ErrorCode == 249)
                {
                    throw new BrametraMailboxAccessDeniedException("Unable to connect to mailbox. There may be a permissions problem, or the mailbox is throttled.");
                }

                throw;
            }
        }

        /// <summary>
        /// Recursively marks each InProcess node Processed and leaves other states alone, so no
        /// folder is shown as still running after an abort.
        /// </summary>
        private void ResetFolderProcessingState(FolderCopyingProgressInformation fpi)
        {
            if (fpi.State == FolderProgressState.InProcess) fpi.State = FolderProgressState.Processed; // reset current state
            foreach (FolderCopyingProgressInformation child_fpi in fpi.SubFolders.Values)
            {
                ResetFolderProcessingState(child_fpi);
            }
        }

        /// <summary>
        /// Builds the progress tree. Subfolders are read in pages of 300 (offsets 0, 300, 600 and
        /// so on while MoreAvailable) with display name, subfolder flag, item count, class and
        /// well-known name. With SkipUndocumentedFolders on, folders the source says to skip are
        /// dropped; the rest are sorted by display name and each gets a node keyed by display name
        /// with its item count. A name already present keeps its first node, so two folders with
        /// the same name share one node. Recursion happens only when BuildSourceFolderTree is set.
        /// </summary>
        private void _BuildSourceFolderTree(BrametraFolderId sourceFolderId, FolderCopyingProgressInformation fpi)
        {
            BrametraFindFoldersResults foundSourceFolders = null;

            // Request the subfolders.
            int offset = 0;
            BrametraFolderView folderView = new BrametraFolderView(300, offset, BrametraOffsetBasePoint.Beginning);
            folderView.PropertySet = new BrametraPropertySet(BrametraBasePropertySet.IdOnly);
            folderView.PropertySet.Add(BrametraFolderSchema.DisplayName);
            folderView.PropertySet.Add(BrametraFolderSchema.HasSubfolders);
            folderView.PropertySet.Add(BrametraFolderSchema.TotalCount);
            folderView.PropertySet.Add(BrametraFolderSchema.FolderClass);
            folderView.PropertySet.Add(BrametraFolderSchema.WellKnownFolderName);

            do
            {
                CheckState();

                SourceFindFoldersRequest request = new SourceFindFoldersRequest(sourceFolderId, folderView);
                requestQueue_.Put(request);
                SourceFindFoldersResponse response = (SourceFindFoldersResponse)GetSourceResponse();
                foundSourceFolders = response.Results;

                fpi.ChildFolderCount = foundSourceFolders.Folders.Count;

                // Sort folders
                List<BrametraFolder> sortedFolders = new List<BrametraFolder>();
                foreach (BrametraFolder folder in foundSourceFolders.Folders)
                {
                    if (SkipUndocumentedFolders && source_.SkipFolderToRead(folder.FolderClass, folder.DisplayName, folder.WellKnownFolderName))
                    {
                        continue;
                    }
                    sortedFolders.Add(folder);
                }
                
                // Both null compare equal, a null name sorts before any other, and other names use
                // string.CompareTo, which is culture-sensitive.
                sortedFolders.Sort((BrametraFolder x, BrametraFolder y) => { return x.DisplayName == null && y.DisplayName == null ? 0 :
                                                                                  (x.DisplayName == null ? -1 : 
                                                                                    (y.DisplayName == null ? 1 : x.DisplayName.CompareTo(y.DisplayName))); });

                foreach (BrametraFolder folder in sortedFolders)
                {
                    if (!fpi.SubFolders.ContainsKey(folder.DisplayName))
                    {
                        fpi.SubFolders[folder.DisplayName] = (new FolderCopyingProgressInformation(fpi, folder.DisplayName));
                        fpi.SubFolders[folder.DisplayName].TotalItemCount = folder.TotalCount;

                        SendProgress("", true, "", false);
                    }

                    if (BuildSourceFolderTree) _BuildSourceFolderTree(folder.Id, fpi.SubFolders[folder.DisplayName]);
                }

                offset += 300;
                folderView.Offset = offset;
            } while (foundSourceFolders.MoreAvailable);
        }

        /// <summary>
        /// Handles a connection failure: logs it, closes whichever sides are cloud endpoints, then
        /// either throws BrametraNetworkOutageException or waits. The budget is counted from the
        /// last successful source operation.
        /// </summary>
        private void ProcessConnectionIssue(BrametraConnectionException ex)
        {
            logger_.LogError(ex);

            if (dest_.IsCloudEndpoint)
            {
                SafeCloseDataService(dest_);
            }

            if (source_.IsCloudEndpoint)
            {
                SafeCloseDataService(source_);
            }

            logger_.LogDebug(String.Format("Last successful timestamp: {0}", sourceLastSuccessfulTimestamp_));

            // Example with TotalDisconnectionTimeInMinutes 30: a failure 31 minutes after the last
            // success throws; one at 20 minutes waits serverBusyRetryTimeInSeconds_ for
            // server-busy errors or connectionRetryTimeInSeconds_ otherwise.
            if (sourceLastSuccessfulTimestamp_.AddMinutes(TotalDisconnectionTimeInMinutes) < DateTime.Now)
            {
                // incomplete data case
                throw new BrametraNetworkOutageException("All connection attempts were unsuccessful.");
            }

            WaitBeforeNextAttempt(ex is BrametraServerBusyException ? serverBusyRetryTimeInSeconds_ : connectionRetryTimeInSeconds_);
        }

        /// <summary>
        /// Mirrors one folder level depth-first. Source and destination subfolders are listed; each
        /// source subfolder is matched to a destination folder by well-known or display name and
        /// removed from the candidates, then found or created and recursed into. Processed nodes,
        /// Historical Items when ignored and folders the destination declines are skipped. The
        /// folder's own items are copied after all its subfolders, and destination folders left
        /// unmatched are removed when DeleteItemsMissingOnSource is on.
        /// </summary>
        private void ImportFolder(BrametraFolder sourceFolder, BrametraFolderId destFolderId, FolderCopyingProgressInformation fpi)
        {
            currentProcessingFpi_ = fpi;

            List<BrametraFolder> sourceSubFolders = GetSourceFolders(sourceFolder.Id);
            fpi.ChildFolderCount = sourceSubFolders.Count;

            List<BrametraFolder> destSubFolders = null;
            try
            {
                destSubFolders = GetDestFolders(destFolderId);
            }
            catch (BrametraException ex)
            {
                // A server error listing destination folders skips this folder and everything
                // below it for this run, recorded as a failed item; other errors propagate.
                if (ex.InnerException != null && ex.InnerException is ServiceResponseException)
                {
                    logger_.LogDebug(ex.ToString());
                    string message = "Unable to list folders in folder '" + fpi.DisplayName + "'. This may be a temporary issue.";
                    SendProgress(message, true, "", false);

                    _ReportFailedItem(message, ex, null);

                    return;
                }
                else throw;
            }

            // Keyed by folder id so matched folders can be removed; what remains after the loop
            // are destination folders with no source counterpart.
            Dictionary<BrametraFolderId, BrametraFolder> destFoldersIdMapping = destSubFolders.ToDictionary(folder => folder.Id, folder => folder);

            foreach (BrametraFolder subFolder in sourceSubFolders)
            {
                // avoiding value type cast error
                BrametraFolderId folderIdentifier = (from x in destFoldersIdMapping
                                                where (x.Value.WellKnownFolderName != null && subFolder.WellKnownFolderName != null &&
                                                                x.Value.WellKnownFolderName == subFolder.WellKnownFolderName) ||
                                                                x.Value.DisplayName == subFolder.DisplayName
                                                select x.Key)
                                               .FirstOrDefault();

                // The match is removed before any skip check, so a skipped folder is never treated
                // as missing on source.
                if (folderIdentifier != null)
                {
                    destFoldersIdMapping.Remove(folderIdentifier);
                }

                if (!fpi.SubFolders.ContainsKey(subFolder.DisplayName))
                {
                    fpi.SubFolders[subFolder.DisplayName] = new FolderCopyingProgressInformation(fpi, subFolder.DisplayName);
                }

                // Nodes already Processed, whether finished, skipped or given up earlier in this
                // Copy, are not revisited.
                if (fpi.SubFolders[subFolder.DisplayName].State == FolderProgressState.Processed)
                {
                    continue;
                }

                fpi.SubFolders[subFolder.DisplayName].TotalItemCount = subFolder.TotalCount;
                SendProgress("", true, "", false);

                if (IgnoreHistoricalItems && subFolder.DisplayName == "Historical Items")
                {
                    continue;
                }

                if (dest_.SkipFolderToSave(sourceFolder.Id, subFolder.FolderClass, subFolder.DisplayName, subFolder.WellKnownFolderName))
                {
                    SendProgress(string.Format("Skipping folder {0}.", subFolder.DisplayName), true, "", false);
                    continue;
                }

                BrametraFolderId destSubFolderId = _FindOrCreateDestinationFolder(subFolder, destFolderId);
                if (destSubFolderId == null)
                {
                    continue;
                }

                SendProgress(string.Format("Processing folder {0}.", subFolder.DisplayName), true, "", false);

                // The subfolder is pushed on the processing stack for the recursive call and
                // popped in finally even if the copy throws.
                AddSubFolderToProcessingFolders(subFolder);

                try
                {
                    ImportFolder(subFolder, destSubFolderId, fpi.SubFolders[subFolder.DisplayName]);
                }
                finally
                {
                    RemoveSubFolderFromProcessingFolders(subFolder);
                }

                // The recursive call replaced currentProcessingFpi_ with a child node; it is
                // restored so a skip reported later marks this folder.
                currentProcessingFpi_ = fpi;

                NotifyAboutProcessedItems(fpi, subFolder);
            }
            SendProgress("", true, "", false);

            DownloadItems(sourceFolder, destFolderId, fpi);

            if (dest_.Config.DeleteItemsMissingOnSource)
            {
                try
                {
                    // Don't delete items from this folder, it is used for saving messages that are missing on source
                    if (!_currentProcessingFolderList.Exists(x => x.Properties[BrametraFolderSchema.DisplayName].ToString() == "Historical Items"))
                    {
                        // Each leftover destination folder is deleted or emptied by _DeleteFolder,
                        // with its items moved to Historical Items.
                        foreach (BrametraFolder missingDestSubFolder in destFoldersIdMapping.Values)
                        {
                            _DeleteFolder(missingDestSubFolder);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogError(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// The wording depends on DownloadMessageHeadersOnly; the number is the subfolder's
        /// SavedItemCount either way.
        /// </summary>
        private void NotifyAboutProcessedItems(FolderCopyingProgressInformation fpi, BrametraFolder subFolder)
        {
            if (DownloadMessageHeadersOnly)
            {
                SendProgress(string.Format("Completed folder {0}. {1} items were found.", subFolder.DisplayName, fpi.SubFolders[subFolder.DisplayName].SavedItemCount), true, "", false);
            }
            else
            {
                SendProgress(string.Format("Completed folder {0}. {1} new items were copied.", subFolder.DisplayName, fpi.SubFolders[subFolder.DisplayName].SavedItemCount), true, "", false);
            }
        }

        /// <summary>
        /// Finds the destination folder for a source folder: by well-known name first when the
        /// source has one, then by display name, else creates it with the source's name, class and
        /// well-known name. Each search asks for a single result. Returns null when creation fails,
        /// and ImportFolder then skips the folder.
        /// </summary>
        BrametraFolderId _FindOrCreateDestinationFolder(BrametraFolder sourceFolder, BrametraFolderId destFolderId)
        {
            if (sourceFolder.WellKnownFolderName.HasValue)
            {
                BrametraFindFoldersResults dstFolders = dest_.FindFolders(destFolderId, new BrametraSearchFilter.IsEqualTo(BrametraFolderSchema.WellKnownFolderName, sourceFolder.WellKnownFolderName), new BrametraFolderView(1));
                if (dstFolders.Folders.Count > 0)
                {
                    return dstFolders.Folders[0].Id;
                }
            }

            BrametraFindFoldersResults destSubFoldersRes = dest_.FindFolders(destFolderId, new BrametraSearchFilter.IsEqualTo(BrametraFolderSchema.DisplayName, sourceFolder.DisplayName), new BrametraFolderView(1));
            if (destSubFoldersRes.Folders.Count > 0)
            {
                return destSubFoldersRes.Folders[0].Id;
            }

            BrametraFolder destFolder = null;
            logger_.LogInfo(string.Format("Creating folder {0}.", sourceFolder.DisplayName));
            destFolder = dest_.CreateFolder(sourceFolder.DisplayName, sourceFolder.FolderClass, sourceFolder.WellKnownFolderName, destFolderId);

            if (destFolder == null)
            {
                logger_.LogInfo("Cannot create the folder.");
                return null;
            }
            logger_.LogInfo("The folder has been created successfully.");

            return destFolder.Id;
        }

        /// <summary>
        /// Pushes the folder's name, class and well-known name;
        /// RemoveSubFolderFromProcessingFolders pops the entry.
        /// </summary>
        private void AddSubFolderToProcessingFolders(BrametraFolder subFolder)
        {
            BrametraPropertyBag pb = new BrametraPropertyBag();
            pb.Properties.Add(BrametraFolderSchema.DisplayName, subFolder.DisplayName);
            pb.Properties.Add(BrametraFolderSchema.FolderClass, subFolder.FolderClass);
            pb.Properties.Add(BrametraFolderSchema.WellKnownFolderName, subFolder.WellKnownFolderName);

            _currentProcessingFolderList.Add(pb);
        }

        /// <summary>
        /// Pops the top entry only when its name and class match the folder; on an empty stack or a
        /// mismatch the stack is left unchanged and the case is logged at debug level.
        /// </summary>
        private void RemoveSubFolderFromProcessingFolders(BrametraFolder subFolder)
        {
            if (_currentProcessingFolderList.Count == 0)
            {
                logger_.LogDebug("RemoveSubFolderFromProcessingFolders: a list is empty.");
                return;
            }

            BrametraPropertyBag pb = _currentProcessingFolderList[_currentProcessingFolderList.Count - 1];
            if ((string)pb[BrametraFolderSchema.DisplayName] != subFolder.DisplayName || (string)pb[BrametraFolderSchema.FolderClass] != subFolder.FolderClass)
            {
                logger_.LogDebug("RemoveSubFolderFromProcessingFolders: the last element is not equal to current folder.");
                return;
            }

            _currentProcessingFolderList.RemoveAt(_currentProcessingFolderList.Count - 1);
        }

        /// <summary>
        /// Copies a folder's items with its state InProcess meanwhile.
        /// BrametraItemLimitReachedForFolder ends the folder early with an Info note, worded for
        /// slow or normal mode; the folder is still marked Processed and counted. Other exceptions
        /// leave the state InProcess, so a retry in Copy processes the folder again.
        /// </summary>
        private void DownloadItems(BrametraFolder sourceFolder, BrametraFolderId destFolderId, FolderCopyingProgressInformation fpi)
        {
            fpi.State = FolderProgressState.InProcess;

            EWSThrottleController.ResetParametersForFolder(sourceFolder, fpi);

            try
            {
                ImportItems(sourceFolder.Id, destFolderId, fpi);
            }
            catch (BrametraItemLimitReachedForFolder)
            {
                string message = "";
                if (EWSThrottleController.IsSlowMode)
                {
                    message = String.Format("The mailbox is throttled on folder '{0}', and the maximum number of items have been downloaded on this run. The backup of this folder will continue on the next run.", fpi.DisplayName);
                }
                else
                {
                    message = String.Format("The maximum number of items in folder '{0}' have been downloaded on this run. The backup of this folder will continue on the next run.", fpi.DisplayName);
                }
                SendProgress(message, true, "", false);
                RunResult.MailboxesResults.Last().Notifications.Add(new Notification(MailboxResultStatus.Info, message));
            }

            EWSThrottleController.ProcessFolderComplete();
            fpi.State = FolderProgressState.Processed;

            RunResult.MailboxesResults.Last().FoldersDownloaded += 1;
        }

        /// <summary>
        /// Removes a destination folder that has no source counterpart; Historical Items is never
        /// touched. Subfolders are handled first, then the folder's items are moved to Historical
        /// Items, and the folder is hard-deleted only if the destination allows it, otherwise just
        /// emptied. The folder stays on the processing stack throughout, so the move receives its
        /// path.
        /// </summary>
        private void _DeleteFolder(BrametraFolder folder)
        {
            // Historical Items folder can't be deleted
            if (folder.DisplayName == "Historical Items")
            {
                return;
            }

            AddSubFolderToProcessingFolders(folder);

            try
            {
                bool fCanBeDeleted = dest_.CanFolderBeDeleted(folder);

                if (fCanBeDeleted)
                {
                    SendProgress(string.Format("Deleting folder: {0}", folder.DisplayName), true, "", false);
                }
                else
                {
                    SendProgress(string.Format("Cleaning up folder: {0}", folder.DisplayName), true, "", false);
                }

                List<BrametraFolder> subFolders = GetDestFolders(folder.Id);
                foreach (BrametraFolder subFolder in subFolders)
                {
                    _DeleteFolder(subFolder);
                }

                List<BrametraItem> items = GetDestFolderItems(folder.Id);
                _MoveItemsToHistoricalItems(items);

                if (fCanBeDeleted)
                {
                    dest_.DeleteFolder(folder.Id, BrametraDeleteMode.HardDelete);
                    SendProgress("The folder has been deleted successfully.", true, "", false);
                }
                else
                {
                    SendProgress("The folder has been cleaned up successfully.", true, "", false);
                }
            }
            finally
            {
                RemoveSubFolderFromProcessingFolders(folder);
            }
        }

        /// <summary>
        /// Copies a folder's items that are not yet on the destination. Source items are listed and
        /// destination items grouped by UniqueId; each source item is then skipped (source or
        /// destination declines its class), matched to an existing copy, or queued. Queued items
        /// are flushed in batches: bound with the chosen property set, given their attachments
        /// unless only headers are wanted, saved and reported to the throttle controller.
        /// Destination items never matched are moved to Historical Items when
        /// DeleteItemsMissingOnSource is on.
        /// </summary>
        private void ImportItems(BrametraFolderId sourceFolderId, BrametraFolderId destFolderId, FolderCopyingProgressInformation fpi)
        {
            currentFolderName_ = fpi.DisplayName;

            List<BrametraItem> foundItems = null;
            Dictionary<BrametraUniqueId, List<BrametraItem>> destFolderItems = null;
            int itemNo = 0;
            int n = 0;
            try
            {
                foundItems = GetSourceFolderItems(sourceFolderId, null);

                _UpdateSourceLastSuccessfulTimestamp();

                // itemNo numbers progress lines after items saved earlier. n holds the same count
                // and absorbs that many already-present hits, so they are not counted as skipped:
                // SavedItemCount 5 and 7 source items already present give 5 absorbed hits and
                // SkippedItemCount 2.
                itemNo = fpi.SavedItemCount + 1;
                n = fpi.SavedItemCount;

                // Subtracting the value from itself sets it to 0 for this pass.
                fpi.SkippedItemCount -= fpi.SkippedItemCount;
                fpi.MatchedItemCount = foundItems.Count;

                // TotalItemCount only grows: a count of 100 from the tree scan becomes 105 when
                // 105 items are listed now.
                if (foundItems.Count > fpi.TotalItemCount) fpi.TotalItemCount = foundItems.Count;

                SendProgress("", true, "", false);

                // Several destination items may share a UniqueId, so each id maps to a list, and
                // IsItemExistInDestinationFolder takes one entry per match.
                destFolderItems = new Dictionary<BrametraUniqueId, List<BrametraItem>>();

                foreach (BrametraItem destItem in GetDestFolderItems(destFolderId))
                {
                    if (!destFolderItems.ContainsKey(destItem.UniqueId))
                        destFolderItems[destItem.UniqueId] = new List<BrametraItem>();
                    destFolderItems[destItem.UniqueId].Add(destItem);
                }
            }
            catch (BrametraServerBusyException)
            {
                // Rethrown so Copy waits the server-busy time before the next attempt.
                LogInfo(String.Format("ServerBusyException occured on main thread while scanning folder '{0}'.", currentFolderName_));
                throw;
            }
            catch (BrametraException ex)
            {
                // A server error listing source or destination items skips this folder's items for
                // this run and records a failed item; other errors propagate.
                if (ex.InnerException != null && ex.InnerException is ServiceResponseException)
                {
                    logger_.LogDebug(ex.ToString());
                    string message = "Unable to list items in folder '" + fpi.DisplayName + "'. This may be a temporary issue.";
                    SendProgress(message, true, "", false);

                    _ReportFailedItem(message, ex, null);

                    return;
                }
                else throw;
            }


            #region Downloading items that don't exist on destination folder
            List<BrametraItem> itemsToSave = new List<BrametraItem>();
            BrametraItem itemUniqueId = null;
            int itemsSizeTotal = 0;
            // Passed to the attachment request; items it holds afterwards are dropped from the
            // batch.
            HashSet<BrametraItem> failedItems = new HashSet<BrametraItem>();
            for (int i = 0; i < foundItems.Count; i++)
            {
                itemUniqueId = foundItems[i];

                // skip some messages
                if (source_.SkipItemToRead(itemUniqueId.ItemClass))
                {
                    logger_.LogDebug("Skip item: " + itemUniqueId.ItemClass);
                    fpi.SkippedItemCount++;
                }
                else if (dest_.SkipItemToSave(itemUniqueId.ItemClass))
                {
                    fpi.SkippedItemCount++;
                }
                // skip existent (on destination) messages
                else if (IsItemExistInDestinationFolder(itemUniqueId, destFolderItems))
                {
                    if (n > 0) n--;
                    else fpi.SkippedItemCount++;
                }
                else
                {
                    itemsToSave.Add(itemUniqueId);
                    itemsSizeTotal += itemUniqueId.Size;
                }

                // Keep collecting unless this is the last item, the batch holds ItemsPageSize
                // items, or its sizes reach ItemsMaxTotalSize. Example with page size 3 and 7 new
                // small items: flushes after items 3, 6 and 7. With & all three comparisons are
                // evaluated.
                if (i < foundItems.Count - 1
                    & itemsToSave.Count < source_.Config.ItemsPageSize // max amount of items per call - varies for EWS and IMAP
                    & itemsSizeTotal < source_.Config.ItemsMaxTotalSize)
                {
                    continue;
                }

                // A flush point with nothing queued, because every item was skipped or already
                // present, only refreshes progress.
                if (itemsToSave.Count == 0)
                {
                    SendProgress("", true, "", false);
                    continue;
                }

                BrametraPropertySet propertySet = DefineBindingPropertySet();

                List<BrametraItem> boundItems = new List<BrametraItem>();
                try
                {
                    // Example range: itemNo 6 with 3 queued prints 'items 6 to 8'.
                    SendProgress("", true, String.Format("Loading items {0} to {1} from folder {2}", itemNo, itemNo + itemsToSave.Count - 1, fpi.DisplayName), false);
                    SourceBindToItemsRequest bindRequest = new SourceBindToItemsRequest(itemsToSave, propertySet);
                    requestQueue_.Put(bindRequest);
                    SourceBindToItemsResponse bindResponse = (SourceBindToItemsResponse)GetSourceResponse();

                    boundItems = bindResponse.Items;

                    // Each successful source step refreshes the last-success time, which
                    // ProcessConnectionIssue measures the disconnection budget from.
                    _UpdateSourceLastSuccessfulTimestamp();

                    if (!DownloadMessageHeadersOnly)
                    {
                        failedItems.Clear();
                        logger_.LogDebug(String.Format("boundItems count: {0}", boundItems.Count));
                        SendProgress("", true, String.Format("Loading attachments for items {0} to {1} from folder {2}", itemNo, itemNo + boundItems.Count - 1, fpi.DisplayName), false);
                        SourceLoadAttachmentsRequest sourceLoadAttachmentsRequest = new SourceLoadAttachmentsRequest(boundItems, failedItems);
                        requestQueue_.Put(sourceLoadAttachmentsRequest);
                        GetSourceResponse(); // dependency here

                        _UpdateSourceLastSuccessfulTimestamp();

                        // Items whose attachments failed are dropped, so only complete items go to
                        // SaveItems.
                        boundItems.RemoveAll(x => failedItems.Contains(x));
                        logger_.LogDebug(String.Format("boundItems count: {0}; failedItems count: {1}", boundItems.Count, failedItems.Count));
                    }

                    // Read counts include only the items that survived the attachment step.
                    fpi.ReadItemCount += boundItems.Count;
                    pi_.TotalItemsReceived += boundItems.Count;
                }
                catch (BrametraConnectionException)
                {
                    // Connection and stop errors abort the folder and reach Copy's retry or stop
                    // handling.
                    throw;
                }
                catch (BrametraStopException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    // Bound items whose attachments did not all load are not saved either; they stay
                    // absent from the destination and are retried on a later run.
                    boundItems.Clear();

                    logger_.LogError(ex);
                }

                #endregion

                // The saved count is compared before and after, since OnItemSaved increments
                // SavedItemCount for each item the destination reports saved.
                int prevSavedMessagesAmount = fpi.SavedItemCount;
                SendProgress("", true, String.Format("Saving items {0} to {1} from folder {2}", itemNo, itemNo + boundItems.Count - 1, fpi.DisplayName), false);
                SaveItems(boundItems, destFolderId, fpi);

                // The throttle controller gets the folder's running saved count. It may throw
                // BrametraItemLimitReachedForFolder to end this folder for the run; DownloadItems
                // catches that.
                EWSThrottleController.ProcessItemDownload(fpi.SavedItemCount);
                // Example: 10 bound items and SavedItemCount going from 20 to 28 give 8 saved and
                // 2 logged as not saved.
                int itemsSaved = fpi.SavedItemCount - prevSavedMessagesAmount;
                if (itemsSaved > 0)
                {
                    logger_.LogInfo(String.Format("{0} items from folder {1} have been saved successfully", itemsSaved, fpi.DisplayName));
                }
                if (boundItems.Count > itemsSaved)
                {
                    logger_.LogInfo(String.Format("{0} items from folder {1} have not been saved", boundItems.Count - itemsSaved, fpi.DisplayName));
                }

                // Only bound items advance the numbering, so items dropped from the batch do not
                // use numbers.
                itemNo += boundItems.Count;

                boundItems.Clear();
                itemsToSave.Clear();
                itemsSizeTotal = 0;
            }

            // Entries still in destFolderItems were never matched by a source item; they are moved
            // to Historical Items unless this folder lies inside Historical Items.
            if (dest_.Config.DeleteItemsMissingOnSource && destFolderItems.Count != 0)
            {
                try
                {
                    // Don't delete items from this folder, it is used for saving messages that are missing on source
                    if (!_currentProcessingFolderList.Exists(x => x.Properties[BrametraFolderSchema.DisplayName].ToString() == "Historical Items"))
                    {
                        // Duplicates under each id are flattened into one list.
                        List<BrametraItem> missingItems = destFolderItems.Values.ToList().SelectMany(x => x).ToList();
                        _MoveItemsToHistoricalItems(missingItems);
                    }
                }
                catch (Exception ex)
                {
                    LogError(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Headers-only mode binds ids, class, times, subject, size, attachments, sender and To and
        /// Cc recipients; otherwise first-class properties are requested.
        /// </summary>
        private BrametraPropertySet DefineBindingPropertySet()
        {
            if (DownloadMessageHeadersOnly)
            {
                return new BrametraPropertySet(BrametraBasePropertySet.IdOnly, new BrametraPropertyDefinition[] { BrametraItemSchema.ItemClass, BrametraItemSchema.UniqueId, BrametraItemSchema.LastModifiedTime,
                    BrametraItemSchema.Subject, BrametraItemSchema.DateTimeReceived, BrametraItemSchema.DateTimeSent, BrametraItemSchema.Size, BrametraItemSchema.Attachments,
                    BrametraEmailMessageSchema.From, BrametraEmailMessageSchema.ToRecipients, BrametraEmailMessageSchema.CcRecipients});
            }
            else
            {
                return new BrametraPropertySet(BrametraBasePropertySet.FirstClassProperties);
            }
        }

        /// <summary>
        /// Moves destination items in chunks of 1000. A destination implementing IDestDataService
        /// receives the processing-folder stack with the ids; others use DeleteItems with the
        /// MoveToHistoricalItems mode. Ranges count from 0: 2500 items show 0 to 999, 1000 to 1999
        /// and 2000 to 2499.
        /// </summary>
        private void _MoveItemsToHistoricalItems(List<BrametraItem> items)
        {
            SendProgress(String.Format("Moving {0} items to Historical Items.", items.Count), true, "", false);

            int savedItemsCount = 0;
            List<List<BrametraItem>> missingItemsSubLists = SplitList(items);
            IDestDataService destEwsDataService = dest_ as IDestDataService;
            foreach (List<BrametraItem> missingItemsSubList in missingItemsSubLists)
            {
                SendProgress("", true, String.Format("Moving items {0} to {1} to Historical Items", savedItemsCount, savedItemsCount + missingItemsSubList.Count - 1), false);

                if (destEwsDataService != null)
                {
                    destEwsDataService.MoveItemsToHistoricalItems(_currentProcessingFolderList, BrametraDataService.GetItemsIdsFor(missingItemsSubList));
                }
                else
                {
                    dest_.DeleteItems(BrametraDataService.GetItemsIdsFor(missingItemsSubList), BrametraDeleteMode.MoveToHistoricalItems);
                }

                savedItemsCount += missingItemsSubList.Count;
            }

            SendProgress(String.Format("{0} items have been moved to Historical Items successfully.", items.Count), true, "", false);
        }

        /// <summary>
        /// Slices into consecutive ranges of at most nSize: 2500 items with nSize 1000 give 1000,
        /// 1000 and 500, and an empty list gives no chunks.
        /// </summary>
        static List<List<BrametraItem>> SplitList(List<BrametraItem> items, int nSize = 1000)
        {
            List<List<BrametraItem>> list = new List<List<BrametraItem>>();

            for (int i = 0; i < items.Count; i += nSize)
            {
                list.Add(items.GetRange(i, Math.Min(nSize, items.Count - i)));
            }

            return list;
        }

        /// <summary>
        /// Sends bound items in groups of NumberOfItemsToSaveAtOnce; CopyItems clears the list
        /// after each successful group, which restarts the count. Example: 7 items with group size
        /// 3 are sent as 3, 3 and 1. A size of 0 never matches, since the count is at least 1 after
        /// each Add, so everything goes in the final call.
        /// </summary>
        private void SaveItems(List<BrametraItem> boundItems, BrametraFolderId destFolderId, FolderCopyingProgressInformation fpi)
        {
            List<BrametraItem> toSaveItems = new List<BrametraItem>();
            foreach (BrametraItem item in boundItems)
            {
                toSaveItems.Add(item);
                if (toSaveItems.Count == dest_.Config.NumberOfItemsToSaveAtOnce)
                {
                    CopyItems(toSaveItems, destFolderId, fpi);
                }
            }
            if (toSaveItems.Count != 0)
            {
                CopyItems(toSaveItems, destFolderId, fpi);
            }
        }

        /// <summary>
        /// currentSavingFpi_ is set only around the destination call, so OnItemSaved credits this
        /// folder. On failure a BrametraStopException anywhere in the inner chain is thrown by
        /// itself; otherwise the original exception propagates. The list is cleared only on
        /// success.
        /// </summary>
        private void CopyItems(List<BrametraItem> toSaveItems, BrametraFolderId destFolderId, FolderCopyingProgressInformation fpi)
        {
            currentSavingFpi_ = fpi;
            try
            {
                dest_.CopyItems(toSaveItems, destFolderId);
            }
            catch (BrametraException ex)
            {
                currentSavingFpi_ = null;
                Exception innerEx = ex.InnerException;
                // A stop request wrapped inside a data-service exception is unwrapped, so callers
                // can catch BrametraStopException directly.
                while (innerEx != null)
                {
                    if (innerEx is BrametraStopException) throw innerEx;
                    innerEx = innerEx.InnerException;
                }
                throw;
            }

            currentSavingFpi_ = null;
            toSaveItems.Clear();
        }

        /// <summary>
        /// For each saved item: folder saved count, the mailbox's item and byte totals, and the
        /// run-wide byte counter in pi_.
        /// </summary>
        private void OnItemSaved(int itemSize)
        {
            if (currentSavingFpi_ != null) // null when save mail headers only
            {
                currentSavingFpi_.SavedItemCount++;
                RunResult.MailboxesResults.Last().ItemsDownloaded += 1;
                RunResult.MailboxesResults.Last().BytesDownloaded += itemSize;
                pi_.DataDownloaded["bytes"] += itemSize;
            }
        }

        /// <summary>
        /// Source notifications go either to the run or to the current mailbox's result, the last
        /// entry.
        /// </summary>
        private void OnAddNotification(Notification notification, bool addToRunNotifications)
        {
            if (addToRunNotifications)
            {
                RunResult.Notifications.Add(notification);
            }
            else
            {
                RunResult.MailboxesResults.Last().Notifications.Add(notification);
            }
        }

        /// <summary>
        /// An empty message gets a generic text before being reported.
        /// </summary>
        private void OnReadingItemFailed(Exception ex, BrametraItem item, string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                message = "An item was skipped";
            }

            _ReportFailedItem(message, ex, item);
        }

        private void OnSavingItemFailed(Exception ex, BrametraItem item, string message)
        {
            _ReportFailedItem(message, ex, item);
        }

        /// <summary>
        /// Records a failed item: stop exceptions are ignored; other failures become an Info note
        /// on the current mailbox and a block in the failed-items file with time, message, error,
        /// mailbox, folder and, for an item, its subject and dates. If writing fails, a warning
        /// holding both exceptions goes to the log instead.
        /// </summary>
        private void _ReportFailedItem(string message, Exception ex, BrametraItem item)
        {
            if (ex is BrametraStopException) return;

            try
            {
                RunResult.MailboxesResults.Last().Notifications.Add(new Notification(MailboxResultStatus.Info, string.Format("{0}: {1}", message, ex.Message)));

                StringBuilder sb = new StringBuilder();
                // Local time as 'yyyy-MM-dd HH:mm:ss.ffff, ' followed by the message on the same
                // line.
                sb.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffff, "));
                sb.AppendLine(message);
                sb.AppendLine("Error: " + ex.Message);
                sb.AppendLine("Mailbox: " + currentMailboxName_);
                sb.AppendLine("Folder: " + currentFolderName_);
                if (item != null)
                {
                    sb.AppendLine("Subject: " + item.Subject);
                    sb.AppendLine(string.Format("Received: {0}", item.DateTimeReceived.HasValue ? item.DateTimeReceived.Value.ToString() : ""));
                    sb.AppendLine(string.Format("Sent: {0}", item.DateTimeSent.HasValue ? item.DateTimeSent.Value.ToString() : ""));
                    sb.AppendLine(string.Format("Created: {0}", item.DateTimeCreated.HasValue ? item.DateTimeCreated.Value.ToString() : ""));
                }
                sb.AppendLine("-------------------------------------------------------------------------------");
                File.AppendAllText(_failedItemsFilePath, sb.ToString(), _utf8Encoder);
            }
            catch (Exception ex0)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(message);
                sb.AppendLine("Exception: " + ex.ToString());
                sb.AppendLine(ex0.ToString());
                logger_.LogWarning(sb.ToString());
            }
        }

        internal void OnSendProgressMessage(string message)
        {
            SendProgress(message, true, "", false);
        }

        /// <summary>
        /// The amount is not used; each call refreshes the last-success time that
        /// ProcessConnectionIssue measures the disconnection budget from.
        /// </summary>
        internal void OnItemsDownloaded(int amount)
        {
            _UpdateSourceLastSuccessfulTimestamp();
        }

        internal void OnAttachmentsDownloaded(int amount)
        {
            _UpdateSourceLastSuccessfulTimestamp();
        }

        /// <summary>
        /// Logs a warning with the item's readable properties as sorted XML fragments inside an
        /// &lt;Item&gt; element, then each unreadable property with its issue. Any exception while
        /// formatting is swallowed and the text gathered so far is still logged.
        /// </summary>
        internal void OnReadingItemPropertiesFailed(BrametraPropertyBag propertiesRead, Dictionary<BrametraPropertyDefinitionBase, string> readingPropertiesIssues)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Cannot read the item's properties:");
            try
            {
                List<string> properties = propertiesRead.SaveToXmlList();
                properties.Sort();
                string strData = "<Item>" + string.Join("", properties.ToArray()) + "</Item>";
                sb.AppendLine(FormatXml(strData));
                foreach (KeyValuePair<BrametraPropertyDefinitionBase, string> keyValue in readingPropertiesIssues)
                {
                    sb.AppendFormat("Cannot read the property {0}: {1}\n", keyValue.Key.ToString(), keyValue.Value);
                }
            }
            catch { }
            logger_.LogWarning(sb.ToString());
        }

        /// <summary>
        /// Matches a source item to a destination copy by UniqueId and takes one copy per match, so
        /// duplicates pair one to one: with two copies under an id, the first match leaves one and
        /// the second removes the id. An item without a UniqueId never matches.
        /// </summary>
        private bool IsItemExistInDestinationFolder(BrametraItem item, Dictionary<BrametraUniqueId, List<BrametraItem>> destFolderItems)
        {
            if (item.UniqueId == null || !destFolderItems.ContainsKey(item.UniqueId))
            {
                return false;
            }
            List<BrametraItem> itemListOnDest = destFolderItems[item.UniqueId];
            itemListOnDest.Remove(itemListOnDest[0]);
            if (itemListOnDest.Count == 0)
            {
                destFolderItems.Remove(item.UniqueId);
            }

            return true;
        }

        /// <summary>
        /// Forwards the base signature with an empty detail message.
        /// </summary>
        protected override void SendProgress(string message = "", bool checkState = true, bool sendMessageOnly = false) 
        { 
            SendProgress(message, checkState, "", sendMessageOnly); 
        }
        /// <summary>
        /// Logs a non-empty message and detail, then, if a handler is attached, writes them into
        /// the shared pi_ and passes it on. With checkState true it ends with CheckState, so such
        /// reports in the copy loops are also points where CheckState runs.
        /// </summary>
        protected void SendProgress(string message = "", bool checkState = true, string detailMessage = "", bool sendMessageOnly = false)
        {
            if (string.IsNullOrEmpty(message) == false)
            {
                LogInfo(message);
            }
            if(string.IsNullOrEmpty(detailMessage) == false)
            {
                LogInfo(detailMessage);
            }

            if (OnSendProgress != null)
            {
                pi_.Message = message;
                pi_.DetailMessage = detailMessage;
                pi_.SendMessageOnly = sendMessageOnly;
                 
                OnSendProgress(pi_);
            }
            if (checkState)
            {
                CheckState();
            }
        }

        /// <summary>
        /// Empty until a copy method writes its summary; a stop that returns early leaves the
        /// previous value.
        /// </summary>
        public string GetSummary()
        {
            return summary_;
        }

        /// <summary>
        /// Stops the rebuild manager only if one was created; reading the field avoids creating one
        /// just to stop it.
        /// </summary>
        protected override void _Stop() {
            if (_rebuildManager != null)
            {
                _rebuildManager.Stop();
            }
        }
    }
}
