using System;
using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.EWS
{
    /// <summary>
    /// Exchange mailbox; holds the values given at construction and never changes them. A null SMTP
    /// address stands for the login's own mailbox.
    /// </summary>
    internal class EwsMailbox : BrametraMailbox
    {
        private string name_;
        private string smtpAddress_;
        private string password_;
        private string recipientType_;
        private string userGuid_;

        public override BrametraMailboxId Id
        {
            get
            {
                return new EwsMailboxId(smtpAddress_);
            }
        }

        /// <summary>
        /// Falls back to the SMTP address when no display name was given.
        /// </summary>
        public override string Name
        {
            get
            {
                return String.IsNullOrEmpty(name_) ? smtpAddress_ : name_;
            }
        }

        public override string SmtpAddress
        {
            get
            {
                return smtpAddress_;
            }
        }

        /// <summary>
        /// A non-empty password makes SelectMailbox log in as this mailbox instead of opening it
        /// through the configured login.
        /// </summary>
        public string Password
        {
            get
            {
                return password_;
            }
        }

        public override string RecipientType
        {
            get
            {
                return recipientType_;
            }
        }

        public override string UserGuid
        {
            get
            {
                return userGuid_;
            }
        }

        /// <summary>
        /// Builds a new, unbound root folder object on each call; its id is the top of the
        /// information store (MsgFolderRoot) of this mailbox.
        /// </summary>
        public override BrametraFolder GetRootFolder()
        {
            return new EwsFolder((EwsDataService)DataService, new EwsFolderId(DataService, BrametraWellKnownFolderName.MsgFolderRoot, this));
        }

        /// <summary>
        /// Builds a new, unbound folder object for the root of the public folders. Public folders
        /// belong to no mailbox, so the id carries none.
        /// </summary>
        public override BrametraFolder GetPublicFoldersRoot()
        {
            return new EwsFolder((EwsDataService)DataService, new EwsFolderId(DataService, BrametraWellKnownFolderName.PublicFoldersRoot));
        }

        public EwsMailbox(EwsDataService dataService, string name, string smtpAddress, string password, string recipientType, string userGuid)
            : base(dataService)
        {
            name_ = name;
            smtpAddress_ = smtpAddress;
            password_ = password;
            recipientType_ = recipientType;
            userGuid_ = userGuid;
        }
    }
}
