namespace Brametra.DataAccess.EDB
{
	using System;
    using Common;

	/// <summary>
	/// Mailbox known by id and display name; the address, recipient type and user GUID are not
	/// available here and throw when read.
	/// </summary>
	internal class EdbMailbox : BrametraMailbox
	{
        private EdbMailboxId id_;
        private string name_;

        public override BrametraMailboxId Id
        {
            get { return id_; }
        }

        public override string Name
        {
            get { return name_; }
        }

        public override string SmtpAddress
        {
            get { throw new NotImplementedException("SmtpAddress"); }
        }

        public override string RecipientType
        {
            get { throw new NotImplementedException(); }
        }

        public override string UserGuid
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Each call builds a new folder object for the message folder root, holding no loaded
        /// properties.
        /// </summary>
        public override BrametraFolder GetRootFolder()
        {
            return new EdbFolder(DataService, new EdbFolderId(DataService,
                this,
                BrametraWellKnownFolderName.MsgFolderRoot));
        }

        /// <summary>
        /// No public folder hierarchy is exposed, so this returns null.
        /// </summary>
        public override BrametraFolder GetPublicFoldersRoot()
        {
            return null;
        }

        public EdbMailbox(EdbDataService service, EdbMailboxId id, string name) : base(service)
        {
            id_ = id;
            name_ = name;
        }
    }
}
