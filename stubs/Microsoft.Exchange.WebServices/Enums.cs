// Stand-in for the enums of the EWS Managed API (Microsoft.Exchange.WebServices.Data).
using System;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum ExchangeVersion
    {
        Exchange2007_SP1,
        Exchange2010,
        Exchange2010_SP1,
        Exchange2010_SP2,
        Exchange2013,
        Exchange2013_SP1,
        Exchange2016
    }

    public enum WellKnownFolderName
    {
        Calendar, Contacts, DeletedItems, Drafts, Inbox, Journal, Notes, Outbox, SentItems, Tasks,
        MsgFolderRoot, PublicFoldersRoot, Root, JunkEmail, SearchFolders, VoiceMail,
        RecoverableItemsRoot, RecoverableItemsDeletions, RecoverableItemsVersions, RecoverableItemsPurges,
        ArchiveRoot, ArchiveMsgFolderRoot, ArchiveDeletedItems,
        ArchiveRecoverableItemsRoot, ArchiveRecoverableItemsDeletions, ArchiveRecoverableItemsVersions, ArchiveRecoverableItemsPurges,
        SyncIssues, Conflicts, LocalFailures, ServerFailures, RecipientCache, QuickContacts, ConversationHistory,
        AdminAuditLogs, ToDoSearch, MyContacts, Directory, IMContactList, PeopleConnect, Favorites,
        RecoverableItemsDiscoveryHolds, ArchiveRecoverableItemsDiscoveryHolds, ArchiveInbox,
        RecoverableItemsSubstrateHolds, ArchiveRecoverableItemsSubstrateHolds
    }

    /// <summary>
    /// Error codes of responses. 249 (ErrorAccessDenied) and 307 (ErrorFolderNotFound) follow the
    /// numbering of the real service; the code compares them as numbers.
    /// </summary>
    public enum ServiceError
    {
        NoError = 0,
        ErrorCannotOpenFileAttachment = 60,
        ErrorConnectionFailed = 110,
        ErrorDeletedDuringBackup = 150,
        ErrorInvalidArgument = 380,
        ErrorAccessDenied = 249,
        ErrorFolderNotFound = 307,
        ErrorItemNotFound = 330,
        ErrorMailboxMoveInProgress = 400,
        ErrorMailboxStoreUnavailable = 401,
        ErrorMessageSizeExceeded = 405,
        ErrorNonExistentMailbox = 420,
        ErrorSearchFolderNotInitialized = 470,
        ErrorServerBusy = 480,
        ErrorInvalidOperation = 385,
        ErrorMoveCopyFailed = 415,
        ErrorInvalidIdMalformed = 355,
        ErrorFolderExists = 305,
        ErrorDeleteDistinguishedFolder = 120,
        ErrorAttachmentNotFound = 35,
        ErrorInvalidRequest = 384
    }

    public enum ServiceResult { Success, Warning, Error }
    public enum BasePropertySet { IdOnly, FirstClassProperties }
    public enum BodyType { HTML, Text }
    public enum MapiPropertyType { Binary, BinaryArray, Boolean, Double, Integer, String, SystemTime }
    public enum DefaultExtendedPropertySet { Meeting, Appointment, Common, PublicStrings, Address, InternetHeaders, CalendarAssistant, UnifiedMessaging, Task, Sharing }
    public enum DeleteMode { HardDelete, SoftDelete, MoveToDeletedItems }
    public enum AffectedTaskOccurrence { AllOccurrences, SpecifiedOccurrenceOnly }
    public enum SendCancellationsMode { SendToNone, SendOnlyToAll, SendToAllAndSaveCopy }
    public enum SendInvitationsMode { SendToNone, SendOnlyToAll, SendToAllAndSaveCopy }
    public enum SendInvitationsOrCancellationsMode { SendToNone, SendOnlyToAll, SendOnlyToChanged, SendToAllAndSaveCopy, SendToChangedAndSaveCopy }
    public enum MessageDisposition { SaveOnly, SendOnly, SendAndSaveCopy }
    public enum ConflictResolutionMode { NeverOverwrite, AutoResolve, AlwaysOverwrite }
    public enum FolderTraversal { Shallow, Deep, SoftDeleted }
    public enum ItemTraversal { Shallow, SoftDeleted, Associated }
    public enum OffsetBasePoint { Beginning, End }
    public enum LogicalOperator { And, Or }
    public enum ComparisonMode { Exact, IgnoreCase, IgnoreNonSpacingCharacters, IgnoreCaseAndNonSpacingCharacters }
    public enum ContainmentMode { FullString, Prefixed, Substring, PrefixOnWords, ExactPhrase }
    public enum Importance { Low, Normal, High }
    public enum Sensitivity { Normal, Personal, Private, Confidential }
    public enum PhysicalAddressIndex { None, Business, Home, Other }
    public enum AppointmentType { Single, Occurrence, Exception, RecurringMaster }
    public enum MeetingResponseType { Unknown, Organizer, Tentative, Accept, Decline, NoResponseReceived }
    public enum TaskMode { Normal, Request, RequestAccepted, RequestDeclined, Update, SelfDelegated }
    public enum TaskStatus { NotStarted, InProgress, Completed, WaitingOnOthers, Deferred }
    public enum LegacyFreeBusyStatus { Free, Tentative, Busy, OOF, WorkingElsewhere, NoData }

    [Flags]
    public enum TraceFlags : long
    {
        None = 0,
        EwsRequest = 1,
        EwsResponse = 2,
        EwsResponseHttpHeaders = 4,
        AutodiscoverRequest = 8,
        AutodiscoverResponse = 16,
        AutodiscoverResponseHttpHeaders = 32,
        AutodiscoverConfiguration = 64,
        DebugMessage = 128,
        EwsRequestHttpHeaders = 256,
        AutodiscoverRequestHttpHeaders = 512,
        All = long.MaxValue
    }
}
