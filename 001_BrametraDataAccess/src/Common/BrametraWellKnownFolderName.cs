namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Well-known folders. The value is passed as is to the native PST library, which also uses it
    /// as the nid of the folder; the order is that of the EWS folder names, HistoricalItems is the
    /// layer's own folder.
    /// </summary>
    public enum BrametraWellKnownFolderName
    {
        Calendar,
        Contacts,
        DeletedItems,
        Drafts,
        Inbox,
        Journal,
        Notes,
        Outbox,
        SentItems,
        Tasks,
        MsgFolderRoot,
        PublicFoldersRoot,
        Root,
        JunkEmail,
        SearchFolders,
        VoiceMail,
        RecoverableItemsRoot,
        RecoverableItemsDeletions,
        RecoverableItemsVersions,
        RecoverableItemsPurges,
        RecoverableItemsDiscoveryHolds,
        RecoverableItemsSubstrateHolds,
        ArchiveRoot,
        ArchiveInbox,
        ArchiveMsgFolderRoot,
        ArchiveDeletedItems,
        ArchiveRecoverableItemsRoot,
        ArchiveRecoverableItemsDeletions,
        ArchiveRecoverableItemsVersions,
        ArchiveRecoverableItemsPurges,
        ArchiveRecoverableItemsDiscoveryHolds,
        ArchiveRecoverableItemsSubstrateHolds,
        SyncIssues,
        Conflicts,
        LocalFailures,
        ServerFailures,
        RecipientCache,
        QuickContacts,
        ConversationHistory,
        AdminAuditLogs,
        ToDoSearch,
        MyContacts,
        Directory,
        IMContactList,
        PeopleConnect,
        Favorites,
        HistoricalItems
    }
}
