namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Where the special folders of a backup (In-Place Archive, Historical Items, Recoverable
    /// Items) are restored to. The front end names the targets with the upper-case aliases.
    /// </summary>
    public class BrametraRestoreFolderMappingOptions
    {
        public enum InPlaceArchivesTargets
        {
            /// <summary>
            /// First member is zero, so a new options object targets the main mailbox.
            /// </summary>
            MainMailbox,
            InPlaceArchivesFolder,
            /// <summary>
            /// Aliases share the values of the members above, so either name selects the same
            /// target.
            /// </summary>
            INPLACE_ARCHIVES_MAIN_MAILBOX_TARGET = MainMailbox,
            INPLACE_ARCHIVES_MAILBOX_ITSELF = InPlaceArchivesFolder
        }

        public enum HistoricalItemsTargets
        {
            MailboxRoot,
            HistoricalItemsFolder,
            HISTORICAL_ITEMS_MAIN_MAILBOX_TARGET = MailboxRoot,
            HISTORICAL_ITEMS_MAILBOX_ITSELF = HistoricalItemsFolder
        }

        public enum RecoverableItemsTargets
        {
            MainRecoverableItems,
            RecoverableItemsFolder,
            RECOVERABLE_ITEMS_MAIN_MAILBOX_TARGET = MainRecoverableItems,
            RECOVERABLE_ITEMS_MAILBOX_ITSELF = RecoverableItemsFolder
        }

        /// <summary>
        /// All Restore flags start false and every target starts at its first member.
        /// </summary>
        public BrametraRestoreFolderMappingOptions()
        {
        }

        public bool RestoreInPlaceArchives { get; set; }

        public InPlaceArchivesTargets InPlaceArchivesTarget { get; set; }

        public bool RestoreHistoricalItems { get; set; }

        public HistoricalItemsTargets HistoricalItemsTarget { get; set; }

        public bool RestoreRecoverableItems { get; set; }

        public RecoverableItemsTargets RecoverableItemsTarget { get; set; }
    }
}
