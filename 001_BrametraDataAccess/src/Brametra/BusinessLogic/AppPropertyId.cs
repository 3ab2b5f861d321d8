namespace Brametra.BusinessLogic
{
    /// <summary>
    /// Settings keys; AppSettings maps each to its key name in the settings file.
    /// </summary>
    public enum AppPropertyId
    {
        IgnoreHistoricalItems,
        TotalDisconnectionTimeInMinutes,
        Timeout,
        WorkerThreadNumber,
        ItemsPerRequest,
        MaxItemsPerFolderPerRun,
        MaxRetriesForMailbox,
        RetriesBeforeSwitchToSlowModeForEmailFolders,
        MaxRetriesForEmailFolders,
        RetriesBeforeSwitchToSlowModeForCalendarFolders,
        MaxRetriesForCalendarFolders,
        RetriesBeforeSwitchToSlowModeForOtherFolders,
        MaxRetriesForOtherFolders,
        ItemsMaxTotalSize,
        MaxAttachmentsPerRequest,
        ServerBusyRetryTimeInSeconds,
        ConnectionRetryTimeInSeconds
    }
}
