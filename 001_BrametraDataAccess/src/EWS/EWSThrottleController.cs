using System.Collections.Generic;
using Brametra.BusinessLogic;
using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.EWS
{
    /// <summary>
    /// One download profile; -1 for MaxItemsPerFolderPerRun means no per-folder item cap.
    /// </summary>
    internal class EWSThrottleControllerModeConfig
    {
        internal int WorkerThreadNumber { get; set; }
        internal int ItemsPerRequest { get; set; }
        internal int MaxItemsPerFolderPerRun { get; set; }

        internal EWSThrottleControllerModeConfig()
        {
            WorkerThreadNumber = 4;
            ItemsPerRequest = 100;
            MaxItemsPerFolderPerRun = -1; // no limit per folder
        }
    }

    /// <summary>
    /// Shared state for one mailbox at a time; not synchronised, so all calls must come from one
    /// migration sequence.
    /// </summary>
    internal static class EWSThrottleController
    {
        internal static EWSThrottleControllerModeConfig _normalMode = new EWSThrottleControllerModeConfig();
        internal static EWSThrottleControllerModeConfig _slowMode = new EWSThrottleControllerModeConfig();
        internal static EWSThrottleControllerModeConfig _normalModeForCalendar = new EWSThrottleControllerModeConfig();
        internal static EWSThrottleControllerModeConfig _slowModeForCalendar = new EWSThrottleControllerModeConfig();

        /// <summary>
        /// Maps each normal mode to its slow mode; SwitchToSlowMode needs the current mode to be a
        /// key here.
        /// </summary>
        private static Dictionary<EWSThrottleControllerModeConfig, EWSThrottleControllerModeConfig> _modeMap 
            = new Dictionary<EWSThrottleControllerModeConfig, EWSThrottleControllerModeConfig>();


        private static FolderCopyingProgressInformation _fpi = null;
        private static EWSThrottleControllerModeConfig _currentMode = null;
        private static int _maxRetriesForCurrentFolder = -1;
        private static int _retriesBeforeSwitchToSlowMode = 3;
        private static int _throttledCounterForMailbox = 0;
        private static int _throttledCounterForFolder = 0;

        internal static int MaxRetriesForMailbox { get; set; }
        internal static int RetriesBeforeSwitchToSlowModeForEmailFolders { get; set; }
        internal static int MaxRetriesForEmailFolders { get; set; }
        internal static int RetriesBeforeSwitchToSlowModeForCalendarFolders { get; set; }
        internal static int MaxRetriesForCalendarFolders { get; set; }
        internal static int RetriesBeforeSwitchToSlowModeForOtherFolders { get; set; }
        internal static int MaxRetriesForOtherFolders { get; set; }
        internal static EWSThrottleControllerModeConfig NormalMode { get { return _normalMode; } }
        internal static EWSThrottleControllerModeConfig SlowMode { get { return _slowMode; } }
        internal static EWSThrottleControllerModeConfig NormalModeForCalendar { get { return _normalModeForCalendar; } }
        internal static EWSThrottleControllerModeConfig SlowModeForCalendar { get { return _slowModeForCalendar; } }

        internal static EwsConfig SourceConfig { get; set; }

        public static bool IsSlowMode
        {
            get
            {
                // by default we work in normal mode
                return _currentMode == SlowMode || _currentMode == SlowModeForCalendar;
            }
        }

        /// <summary>
        /// Slow modes halve the threads and shrink batches, with calendars smallest, and cap items
        /// per folder per run.
        /// </summary>
        static EWSThrottleController()
        {
            _slowMode.WorkerThreadNumber = 2;
            _slowMode.ItemsPerRequest = 50; // Server can turn on throttling due to too many items per request
            _slowMode.MaxItemsPerFolderPerRun = 10000;
            _slowModeForCalendar.WorkerThreadNumber = 2;
            _slowModeForCalendar.ItemsPerRequest = 10; // Server can turn on throttling due to too many items per request
            _slowModeForCalendar.MaxItemsPerFolderPerRun = 5000;

            _modeMap.Add(_normalMode, _slowMode);
            _modeMap.Add(_normalModeForCalendar, _slowModeForCalendar);
        }

        /// <summary>
        /// Call before each mailbox; retry limits start at the email folder values.
        /// </summary>
        internal static
        void ResetParametersForMailbox()
        {
            _throttledCounterForMailbox = 0;
            _throttledCounterForFolder = 0;
            _currentMode = null;
            _fpi = null;
            _maxRetriesForCurrentFolder = MaxRetriesForEmailFolders;
            _retriesBeforeSwitchToSlowMode = RetriesBeforeSwitchToSlowModeForEmailFolders;
        }

        /// <summary>
        /// Ignored while a folder is already active, so a nested call does not reset counters;
        /// ProcessFolderComplete must run first.
        /// </summary>
        internal static void ResetParametersForFolder(BrametraFolder folder, FolderCopyingProgressInformation fpi)
        {
            if (SourceConfig == null || _fpi != null)
            {
                return;
            }
            _fpi = fpi;
            _throttledCounterForFolder = 0;
            switch (folder.FolderClass)
            {
                case "IPF.Note":
                    SwitchToMode(NormalMode);
                    _maxRetriesForCurrentFolder = MaxRetriesForEmailFolders;
                    _retriesBeforeSwitchToSlowMode = RetriesBeforeSwitchToSlowModeForEmailFolders;
                    break;
                case "IPF.Appointment":
                    SwitchToMode(NormalModeForCalendar);
                    _maxRetriesForCurrentFolder = MaxRetriesForCalendarFolders;
                    _retriesBeforeSwitchToSlowMode = RetriesBeforeSwitchToSlowModeForCalendarFolders;
                    break;
                default:
                    SwitchToMode(NormalMode);
                    _maxRetriesForCurrentFolder = MaxRetriesForOtherFolders;
                    _retriesBeforeSwitchToSlowMode = RetriesBeforeSwitchToSlowModeForOtherFolders;
                    break;
            }
        }

        /// <summary>
        /// Only server-busy errors count; the mailbox limit is checked before the folder limit, and
        /// both allow the count to equal the limit before throwing.
        /// </summary>
        internal static void ProcessConnectionException(BrametraConnectionException ex)
        {
            if (SourceConfig == null)
            {
                return;
            }
            if (ex is BrametraServerBusyException)
            {
                _throttledCounterForMailbox++;
                if (_throttledCounterForMailbox > MaxRetriesForMailbox)
                {
                    throw new BrametraAttemptLimitReachedForMailbox();
                }

                // Folder counting and mode changes only happen while a folder is active.
                if (_fpi != null)
                {
                    _throttledCounterForFolder++;
                    if (_throttledCounterForFolder > _maxRetriesForCurrentFolder)
                    {
                        throw new BrametraAttemptLimitReachedForFolder(_fpi);
                    }

                    if (!IsSlowMode)
                    {
                        SwitchToSlowMode();
                    }
                }
            }
        }

        /// <summary>
        /// Slow mode starts once folder throttles reach the threshold; with threshold 3, the third
        /// busy error switches.
        /// </summary>
        private static void SwitchToSlowMode()
        {
            if (_throttledCounterForFolder >= _retriesBeforeSwitchToSlowMode)
            {
                SwitchToMode(_modeMap[_currentMode]);
            }
        }

        /// <summary>
        /// Pushes the mode's thread and batch settings into the source config, which SourceConfig
        /// must already hold.
        /// </summary>
        private static void SwitchToMode(EWSThrottleControllerModeConfig mode)
        {
            _currentMode = mode;
            SourceConfig.WorkerThreadNumber = _currentMode.WorkerThreadNumber;
            SourceConfig.ItemsPerRequest = _currentMode.ItemsPerRequest;
        }

        /// <summary>
        /// Throws once the saved count reaches the cap, e.g. 5000 items in slow calendar mode;
        /// normal modes never stop.
        /// </summary>
        internal static void ProcessItemDownload(int savedItemCount)
        {
            if (SourceConfig == null || _fpi == null)
            {
                return;
            }

            if (_currentMode.MaxItemsPerFolderPerRun != -1 && savedItemCount >= _currentMode.MaxItemsPerFolderPerRun)
            {
                throw new BrametraItemLimitReachedForFolder();
            }
        }

        /// <summary>
        /// Clears the active folder so the next ResetParametersForFolder takes effect; counters
        /// reset there.
        /// </summary>
        internal static void ProcessFolderComplete()
        {
            _fpi = null;
            _currentMode = null;
        }
    }
}
