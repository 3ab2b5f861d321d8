namespace Brametra.DataAccess.EDB
{
    using Common;

    /// <summary>
    /// Folder identifier tied to a mailbox, created either from a raw id string or from a
    /// well-known folder name.
    /// </summary>
    internal class EdbFolderId : BrametraFolderId
    {
        private EdbMailbox mailbox_;
        private string id_;

        public EdbMailbox Mailbox { get { return mailbox_; } }
        public string Id { get { return id_; } }

        public EdbFolderId(BrametraDataService dataService, EdbMailbox mailbox, string id) : base(dataService)
        {
            mailbox_ = mailbox;
            id_ = id;
        }

        /// <summary>
        /// Id stays null on this path; the folder is identified only by its well-known name.
        /// </summary>
        public EdbFolderId(BrametraDataService dataService, EdbMailbox mailbox, BrametraWellKnownFolderName folderName) : base(dataService, folderName)
        {
            mailbox_ = mailbox;
        }
    }
}
