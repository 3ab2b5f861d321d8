using System;
using Brametra.DataAccess.Common;



namespace Brametra.DataAccess.LocalFS
{
    /// <summary>
    /// The mailbox name is the root directory path passed in by FindMailboxes.
    /// </summary>
    class LocalFSMailbox : BrametraMailbox
    {
        private String name;

        public override BrametraMailboxId Id => new LocalFSMailboxId();

        public override String Name => name;
        
        public override String SmtpAddress => throw new NotImplementedException("SmtpAddress");

        public override string RecipientType => throw new NotImplementedException();

        public override string UserGuid => throw new NotImplementedException();

        /// <summary>
        /// The root folder id holds no path, only MsgFolderRoot, which LocalFSFolderId.Path
        /// resolves to an empty relative path, i.e. the configured root.
        /// </summary>
        public override BrametraFolder GetRootFolder()
        {
            return new LocalFSFolder(this.DataService, new LocalFSFolderId(this.DataService, BrametraWellKnownFolderName.MsgFolderRoot))
            {
                FolderClass = ""
            };
        }

        public override BrametraFolder GetPublicFoldersRoot()
        {
            return null;
        }

        public LocalFSMailbox(LocalFSDataService service, String name)
            : base(service)
        {
            this.name = name;
        }
    }
}
