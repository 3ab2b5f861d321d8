using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Security.Authentication;
using System.Xml.Linq;

using Brametra.DataAccess.Common;

using Microsoft.VisualBasic.Devices;

using Tuple = System.Tuple;
using System.Security.Cryptography;
using System.Linq;
using System.DirectoryServices;

namespace Brametra.BusinessLogic
{
    /// <summary>
    /// Base for tools that read from a source data service and write to a destination one; owns the
    /// logger, failure list paths, folder and item caches and the Running/Paused/Stopping state
    /// that every paging loop polls.
    /// </summary>
    public abstract class MailTool
    {
        protected const int kMaxNumberOfReconnectionAttempts = 3;
        protected int numberOfReconnectionAttempts_;
        protected BrametraLogger logger_ = null;
        protected string _failedItemsFilePath = null;
        protected string _backupDirBeforeFilePath = null;
        protected string _backupDirAfterFilePath = null;
        protected string _externalAppId = "";
        protected string _externalAppVersion = "";
        protected string _supportCompany = "";

        public enum States { Stopped = 0, Stopping = 1, Running = 2, Paused = 3 };

        protected BrametraDataService source_ = null;
        protected BrametraDataService dest_ = null;
        protected SourceThread sourceThread_ = null;
        protected DateTime sourceLastSuccessfulTimestamp_ = DateTime.Now;
        /// <summary>
        /// Source calls never run on the caller's thread: a request is put here and the matching
        /// reply is taken from responseQueue_ by GetSourceResponse, so only one source request
        /// should be outstanding at a time.
        /// </summary>
        protected SynchronizedQueue<SourceRequest> requestQueue_ = new SynchronizedQueue<SourceRequest>();
        protected SynchronizedQueue<SourceResponse> responseQueue_ = new SynchronizedQueue<SourceResponse>();
        protected Dictionary<BrametraFolderId, List<BrametraFolder>> cachedSourceFolders_ = new Dictionary<BrametraFolderId, List<BrametraFolder>>();
        /// <summary>
        /// Holds the items of just one folder; asking for a different folder drops it before
        /// reloading.
        /// </summary>
        protected Tuple<BrametraFolderId, List<BrametraItem>> cachedItems_ = null;
        public RunResult RunResult = new RunResult();
        private int taskID_;
        private string taskName_;
        private string logsDir_;
        private BrametraLogger.LoggingLevel level_;
        private bool isRunTime_ = true;

        public MailTool(int taskID, string taskName, string logsDir, BrametraLogger.LoggingLevel level, bool isRunTime = true)
        {
            taskID_ = taskID;
            taskName_ = taskName;
            logsDir_ = logsDir;
            level_ = level;
            isRunTime_ = isRunTime;
            this.SkipUndocumentedFolders = true;
            this.DownloadMessageHeadersOnly = false;
        }

        public BrametraSimpleSearchFilter SourceSimpleSearchFilter
        {
            get => source_?.Config?.SimpleSearchFilter;
            set
            {
                // For an EWS source the Received and Created filters are swapped before the filter
                // is stored, and only when Created is set. The passed object itself is changed,
                // and source_ must already exist.
                if (value.Created.IsSet() && source_.Config is EwsConfig)
                {
                    var tmp = value.Received;
                    value.Filters["Received"] = value.Created;
                    value.Filters["Created"] = tmp;
                }
                source_.Config.SimpleSearchFilter = value;
            }
        }

        public States State { get; protected set; }

        /// <summary>
        /// Returns true only when the tool was already stopped; otherwise it marks Stopping, stops
        /// the workers and returns false, and loops blocked in CheckState or GetSourceResponse end
        /// by throwing BrametraStopException.
        /// </summary>
        public bool Stop()
        {
            logger_?.LogInfo("Stopping...");

            if (State == States.Stopped)
                return true;

            // State is set before the services are stopped, so a worker that fails because its
            // service closed sees Stopping and stops instead of retrying.
            this.State = States.Stopping;
            this._Stop();

            if (this.sourceThread_ != null)
                this.sourceThread_.Stop();
            if (this.source_ != null)
            {
                this.source_.Stop();
            }
            if (this.dest_ != null)
            {
                this.dest_.Stop();
            }
            return false;
        }

        protected virtual void _Stop()
        {
        }

        public void Pause()
        {
            this.State = States.Paused;
        }

        public void Resume()
        {
            this.State = States.Running;
        }

        public bool SkipUndocumentedFolders { get; set; }

        public bool DownloadMessageHeadersOnly { get; set; }

        /// <summary>
        /// Must run before CreateDest: it creates logger_, which later steps use for log paths and
        /// output, and source_, which CreateDest compares against.
        /// </summary>
        protected void CreateSource(BrametraConfig sourceConfig)
        {
            CreateLogger(sourceConfig.SourceType);
            LogUsefullInformation();
            // TLS 1.2 is enabled before any service is created so its connections can negotiate
            // it.
            NetworkUtils.EnableTls12();
            logger_.AddTextToLog("Enabled protocols: " + ServicePointManager.SecurityProtocol + "\n");
            logger_.AddTextToLog("Source:\n" + sourceConfig.ToString());
            if (sourceConfig.EnableSessionLog)
            {
                if (sourceConfig is ImapConfig || sourceConfig is PstConfig)
                {
                    // The session log sits next to the main log. For example "task.log" gives
                    // "task-source.log".
                    sourceConfig.SessionLogPath = Path.Combine(Path.GetDirectoryName(logger_.FileName), Path.GetFileNameWithoutExtension(logger_.FileName) + "-source.log");
                }
            }
            source_ = DataServiceFactory.CreateDataService(sourceConfig);
            source_.Logger = logger_;
        }

        /// <summary>
        /// Settings are written into the config before its data service is created. Timeout and
        /// attachment limit come from the EWS section, worker count and page size from
        /// EWSNormalMode.
        /// </summary>
        protected static void ApplyWorkerSettings(BrametraConfig config)
        {
            if (config is EwsConfig)
            {
                EwsConfig ewsConfig = (EwsConfig)config;

                ewsConfig.Timeout = AppSettings.GetAppProperty<int>(
                    AppPropertySection.EWS, AppPropertyId.Timeout);
                ewsConfig.WorkerThreadNumber = AppSettings.GetAppProperty<int>(
                    AppPropertySection.EWSNormalMode, AppPropertyId.WorkerThreadNumber);
                ewsConfig.ItemsPerRequest = AppSettings.GetAppProperty<int>(
                    AppPropertySection.EWSNormalMode, AppPropertyId.ItemsPerRequest);

                ewsConfig.MaxAttachmentsPerRequest = AppSettings.GetAppProperty<int>(
                    AppPropertySection.EWS, AppPropertyId.MaxAttachmentsPerRequest);
            }

            if (config is ImapConfig)
            {
                ImapConfig imapConfig = (ImapConfig)config;

                imapConfig.Timeout = AppSettings.GetAppProperty<int>(
                    AppPropertySection.IMAP, AppPropertyId.Timeout);
                imapConfig.WorkerThreadNumber = AppSettings.GetAppProperty<int>(
                    AppPropertySection.IMAP, AppPropertyId.WorkerThreadNumber);
                imapConfig.ItemsPerRequest = AppSettings.GetAppProperty<int>(
                    AppPropertySection.IMAP, AppPropertyId.ItemsPerRequest);
            }
        }

        /// <summary>
        /// Background thread, so it does not keep the process alive. It serves requestQueue_ and
        /// answers on responseQueue_; source_ must exist first, because the thread is given it.
        /// </summary>
        protected void StartSourceThread()
        {
            sourceThread_ = new SourceThread(logger_, source_, requestQueue_, responseQueue_);
            Thread sourceThread = new Thread(sourceThread_.Run);
            sourceThread.Name = "Source thread";
            sourceThread.IsBackground = true;
            sourceThread.Start();
        }

        protected void CreateLogger(string sourceType)
        {
            logger_ = new BrametraLogger(taskID_, sourceType, logsDir_, level_, isRunTime_);
            logger_.AddTextToLog("Backup task name: " + taskName_ + "\n");
            // Derived file names share the main log's folder and base name: "task.log" gives
            // "task-failed.log", "task-backup-dir-before.log" and "task-backup-dir-after.log".
            _failedItemsFilePath = Path.Combine(Path.GetDirectoryName(logger_.FileName), Path.GetFileNameWithoutExtension(logger_.FileName) + "-failed.log");
            if (isRunTime_)
            {
                // A run creates the failed-items file empty, truncating what an earlier run left.
                File.Create(_failedItemsFilePath).Close();
            }
            _backupDirBeforeFilePath = Path.Combine(Path.GetDirectoryName(logger_.FileName), Path.GetFileNameWithoutExtension(logger_.FileName) + "-backup-dir-before.log");
            _backupDirAfterFilePath = Path.Combine(Path.GetDirectoryName(logger_.FileName), Path.GetFileNameWithoutExtension(logger_.FileName) + "-backup-dir-after.log");
            this.RunResult.LogFiles.Add(logger_.FileName);
        }

        /// <summary>
        /// Appends a dir-style listing of the folder's files (not subfolders) with a total; any
        /// error is only logged, so a missing folder never stops the task.
        /// </summary>
        protected void DumpDirectoryListingToLogFile(string dirPath, string logFilePath)
        {
            try
            {
                var info = new DirectoryInfo(dirPath);
                var files = info.GetFiles();
                long totalSize = 0;

                string message = $"    Directory of {dirPath}\n\n";
                File.AppendAllText(logFilePath, message);

                foreach (var file in files)
                {
                    message = String.Format("{0} {1,12:##0} {2}\n", file.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss"), file.Length, file.Name);
                    totalSize += file.Length;
                    File.AppendAllText(logFilePath, message);
                }
                message = String.Format("            {0} File{1} {2} bytes", files.Length, files.Length != 1 ? "s" : "", totalSize);
                File.AppendAllText(logFilePath, message);
            }
            catch (Exception ex)
            {
                logger_.LogInfo($"Cannot list of directory: {ex}");
            }
        }

        protected void CreateDest(BrametraConfig destConfig, CopyingProgressInformation pi = null)
        {
            // Fails before the destination is opened if both configs point at the same account.
            CheckIfTheAccountsAreTheSame(source_.Config, destConfig);
            // A PST destination always gets a session log path; IMAP gets one only when session
            // logging is enabled.
            if (destConfig is PstConfig || destConfig.EnableSessionLog && destConfig is ImapConfig)
            {
                destConfig.SessionLogPath = Path.Combine(Path.GetDirectoryName(logger_.FileName), Path.GetFileNameWithoutExtension(logger_.FileName) + "-dest.log");
                this.RunResult.LogFiles.Add(destConfig.SessionLogPath);
            }
            dest_ = DataServiceFactory.CreateDataService(destConfig, pi);
            dest_.Logger = logger_;
            if (source_.Config.SimpleSearchFilter != null)
            {
                logger_.AddTextToLog($"{source_.Config.SimpleSearchFilter.ToString()}");
            }
            logger_.AddTextToLog("Destination:\n" + dest_.Config.ToString());
        }

        /// <summary>
        /// Run this method just after configuration was completely loaded
        /// </summary>
        protected void CheckIfTheAccountsAreTheSame(BrametraConfig sourceConfig, BrametraConfig destConfig)
        {
            if (sourceConfig.IsTheSameAccount(destConfig))
                throw new BrametraException("Source and Destination are the same!");
        }

        /// <summary>
        /// Close errors are logged and swallowed so cleanup can go on with the other service.
        /// </summary>
        protected void SafeCloseDataService(BrametraDataService dataService)
        {
            if (dataService != null)
            {
                try
                {
                    dataService.Close();
                }
                catch (Exception ex)
                {
                    LogError(ex);
                }
            }
        }

        protected void LogUsefullInformation()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(System.Environment.OSVersion.ToString());
            sb.Append(" ");
            sb.AppendLine(System.Environment.Is64BitOperatingSystem ? "x64" : "x86");
            sb.AppendLine(string.Format("Processor count: {0}", Environment.ProcessorCount));
            sb.AppendLine(string.Format("Total Physical Memory: {0}", // Uses Microsoft.VisualBasic
                            StringUtils.BytesToString((long)new Microsoft.VisualBasic.Devices.ComputerInfo().TotalPhysicalMemory)));
            sb.AppendLine(string.Format("Available Physical Memory: {0}", // Uses Microsoft.VisualBasic
                            StringUtils.BytesToString((long)new Microsoft.VisualBasic.Devices.ComputerInfo().AvailablePhysicalMemory)));

            sb.AppendLine("Runtime: " + System.Diagnostics.FileVersionInfo.GetVersionInfo(typeof(int).Assembly.Location).ProductVersion);

            sb.AppendLine("AppID: " + _externalAppId + "; version: " + _externalAppVersion + ", supportCompany: " + _supportCompany);
            sb.AppendLine(System.Reflection.Assembly.GetEntryAssembly().GetName().ToString());
            sb.AppendLine("Default protocols: " + ServicePointManager.SecurityProtocol.ToString());

            List<string> l = new List<string>();
            foreach (SecurityProtocolType pr in Enum.GetValues(typeof(SecurityProtocolType)))
            {
                l.Add(pr.ToString());
            }
            sb.AppendLine("Available protocols: " + String.Join(", ", l));

            logger_.AddTextToLog(sb.ToString());
        }

        protected void LogError(Exception ex)
        {
            logger_.LogError(ex);
        }

        protected void LogInfo(string info)
        {
            logger_.LogInfo(info);
        }

        protected void _UpdateSourceLastSuccessfulTimestamp()
        {
            this.sourceLastSuccessfulTimestamp_ = DateTime.Now;
        }

        /// <summary>
        /// Sleeps in one-second steps and calls CheckState each time, so Stop ends the wait within
        /// about a second and Pause holds it. The default of 120 reads "Waiting 2 minutes."; 90
        /// reads "Waiting 1 minute 30 seconds.".
        /// </summary>
        protected void WaitBeforeNextAttempt(int waitingTimeInSeconds = 120)
        {
            string sendMessage = "Waiting";
            int minutes = waitingTimeInSeconds / 60;
            int seconds = waitingTimeInSeconds - (minutes * 60);

            if (minutes > 0)
            {
                sendMessage += string.Format(" {0} minute{1}", minutes, minutes > 1 ? "s" : "");
            }
            if (seconds > 0)
            {
                sendMessage += string.Format(" {0} second{1}", seconds, seconds > 1 ? "s" : "");
            }

            sendMessage += ".";
            SendProgress($"{Thread.CurrentThread.Name} - {sendMessage}", sendMessageOnly: true);

            for (int i = 0; i < waitingTimeInSeconds; i++)
            {
                CheckState();
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Blocks while Paused, returns when Running and throws BrametraStopException when
        /// Stopping. A Stopped state matches no case, so the loop spins without sleeping.
        /// </summary>
        protected void CheckState()
        {
            while (true)
            {
                switch (this.State)
                {
                    case States.Stopping:
                        throw new BrametraStopException();

                    case States.Running:
                        return;

                    case States.Paused:
                        Thread.Sleep(1000);
                        continue;
                }
            }
        }

        protected void ClearCaches()
        {
            cachedSourceFolders_.Clear();
            cachedItems_ = null;
        }

        internal List<BrametraItem> GetSourceFolderItems(BrametraFolderId sourceFolderId, BrametraPropertySet propSet = null)
        {
            // Repeated calls for the same folder return the same cached list instance, whatever
            // propSet is passed.
            if (cachedItems_ != null && cachedItems_.Item1.Equals(sourceFolderId))
            {
                return cachedItems_.Item2;
            }
            else
            {
                cachedItems_ = null;
            }
            if (propSet == null)
            {
                propSet = new BrametraPropertySet(BrametraBasePropertySet.IdOnly, BrametraItemSchema.ItemClass, BrametraItemSchema.UniqueId, BrametraItemSchema.LastModifiedTime);
            }
            List<BrametraItem> itemsSrc = GetFolderItems(source_, sourceFolderId, propSet);
            logger_.LogInfo($"Found {itemsSrc.Count} items in source folder.");
            cachedItems_ = new Tuple<BrametraFolderId, List<BrametraItem>>(sourceFolderId, itemsSrc);
            return itemsSrc;
        }

        internal List<BrametraItem> GetDestFolderItems(BrametraFolderId destFolderId)
        {
            var propSet = new BrametraPropertySet(BrametraBasePropertySet.IdOnly, BrametraItemSchema.ItemClass, BrametraItemSchema.UniqueId, BrametraItemSchema.LastModifiedTime);
            List<BrametraItem> itemsDest = GetFolderItems(dest_, destFolderId, propSet);
            logger_.LogInfo($"Found {itemsDest.Count} items in destination folder.");
            return itemsDest;
        }

        /// <summary>
        /// Pages through a folder's items from offset 0, one page of FindItemsPageSize at a time,
        /// until MoreAvailable is false. With a page size of 100 and 250 items it asks for offsets
        /// 0, 100 and 200.
        /// </summary>
        internal List<BrametraItem> GetFolderItems(BrametraDataService dataService, BrametraFolderId folderId, BrametraPropertySet propSet)
        {
            List<BrametraItem> result = new List<BrametraItem>();
            int pageSize = dataService.Config.FindItemsPageSize;
            int offset = 0;
            BrametraFindItemsResults<BrametraItem> items = null;
            do
            {
                CheckState();
                BrametraItemView view = new BrametraItemView(pageSize, offset, BrametraOffsetBasePoint.Beginning);
                view.PropertySet = propSet;
                view.Traversal = BrametraItemTraversal.Shallow;
                if (dataService == source_)
                {
                    // Source requests also load Size, and this changes the passed property set
                    // itself.
                    view.PropertySet.Add(BrametraItemSchema.Size);

                    requestQueue_.Put(new SourceFindItemsRequest(folderId, view));
                    items = ((SourceFindItemsResponse)this.GetSourceResponse()).Results;
                }
                else
                {
                    items = dataService.FindItems(folderId, view);
                }
                result.AddRange(items);
                // prepare for another iteration
                if (items.MoreAvailable)
                {
                    offset += pageSize;
                }
            } while (items.MoreAvailable);

            return result;
        }

        /// <summary>
        /// Returns documented subfolders sorted by display name, folders without a name first. The
        /// result is cached per parent until ClearCaches runs, so later changes in the source are
        /// not seen.
        /// </summary>
        internal List<BrametraFolder> GetSourceFolders(BrametraFolderId parentFolderId)
        {
            if (cachedSourceFolders_.ContainsKey(parentFolderId))
            {
                return cachedSourceFolders_[parentFolderId];
            }

            var propSet = new BrametraPropertySet(BrametraBasePropertySet.IdOnly);
            propSet.Add(BrametraFolderSchema.DisplayName);
            propSet.Add(BrametraFolderSchema.HasSubfolders);
            propSet.Add(BrametraFolderSchema.TotalCount);
            propSet.Add(BrametraFolderSchema.FolderClass);
            propSet.Add(BrametraFolderSchema.WellKnownFolderName);

            List<BrametraFolder> subAll = GetFolders(source_, parentFolderId, propSet);
            // A successful folder listing counts as proof that the source is still reachable.
            _UpdateSourceLastSuccessfulTimestamp();
            List<BrametraFolder> subDocumented = new List<BrametraFolder>();
            foreach (BrametraFolder subfolder in subAll)
            {
                // With SkipUndocumentedFolders off, every folder is kept; otherwise the source
                // service decides which to skip.
                if (!SkipUndocumentedFolders || !source_.SkipFolderToRead(subfolder.FolderClass, subfolder.DisplayName, subfolder.WellKnownFolderName))
                {
                    subDocumented.Add(subfolder);
                }
            }
            subDocumented.Sort((x, y) =>
            {
                if (x.DisplayName == null && y.DisplayName == null)
                    return 0;
                else
                    if (x.DisplayName == null)
                        return -1;
                    else if (y.DisplayName == null)
                        return 1;
                    else
                        return x.DisplayName.CompareTo(y.DisplayName);
            }
            );
            cachedSourceFolders_[parentFolderId] = subDocumented;
            return subDocumented;
        }

        internal List<BrametraFolder> GetDestFolders(BrametraFolderId parentFolderId)
        {
            var propSet = new BrametraPropertySet(BrametraBasePropertySet.IdOnly);
            propSet.Add(BrametraFolderSchema.DisplayName);
            return GetFolders(dest_, parentFolderId, propSet);
        }

        /// <summary>
        /// Folders are fetched in pages of 300; with 650 folders it asks for offsets 0, 300 and
        /// 600.
        /// </summary>
        internal List<BrametraFolder> GetFolders(BrametraDataService dataService, BrametraFolderId parentFolderId, BrametraPropertySet propSet)
        {
            BrametraFindFoldersResults results = null;
            int offset = 0;
            List<BrametraFolder> result = new List<BrametraFolder>();

            do
            {
                CheckState();
                BrametraFolderView view = new BrametraFolderView(300, offset, BrametraOffsetBasePoint.Beginning);
                view.PropertySet = propSet;
                if (dataService == source_)
                {
                    requestQueue_.Put(new SourceFindFoldersRequest(parentFolderId, view));
                    results = ((SourceFindFoldersResponse)this.GetSourceResponse()).Results;
                }
                else
                {
                    results = dataService.FindFolders(parentFolderId, view);
                }
                if (results.Folders.Count > 0)
                {
                    result.AddRange(results);
                    // prepare for another iteration
                    if (results.MoreAvailable)
                    {
                        offset += 300;
                    }
                }
            } while (results.MoreAvailable);

            return result;
        }

        /// <summary>
        /// Polls the response queue every 200 ms until a reply arrives, throwing
        /// BrametraStopException as soon as Stopping is seen. An error the source thread captured
        /// is thrown again on this thread.
        /// </summary>
        protected SourceResponse GetSourceResponse()
        {
            SourceResponse response = null;
            while (true)
            {
                response = this.responseQueue_.Get();
                if (this.State == MailTool.States.Stopping)
                {
                    throw new BrametraStopException();
                }
                if (response != null)
                    break;
                Thread.Sleep(200);
            }
            if (response.Error != null)
                throw response.Error;
            return response;
        }

        /// <summary>
        /// Returns the input unchanged when it does not parse as XML, so logging never fails on bad
        /// markup.
        /// </summary>
        protected string FormatXml(string xml)
        {
            try
            {
                return XDocument.Parse(xml).ToString();
            }
            catch (Exception)
            {
                return xml;
            }
        }

        protected abstract void SendProgress(string message, bool checkState = true, bool sendMessageOnly = false);
    }
}
