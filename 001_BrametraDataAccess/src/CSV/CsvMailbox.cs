using System;
using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.CSV
{
    /// <summary>
    /// A mailbox backed by CSV output. It has only a name, and SmtpAddress, RecipientType and
    /// UserGuid always throw.
    /// </summary>
    internal class CsvMailbox : BrametraMailbox
    {
        private string name;

        public override BrametraMailboxId Id
        {
            // A new empty id is returned on each call.
            get { return new CsvMailboxId(); }
        }

        public override string Name
        {
            get { return name; }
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

        public CsvMailbox(CsvDataService service, string name)
            : base(service)
        {
            this.name = name;
        }

        /// <summary>
        /// The root is the MsgFolderRoot folder with seq 0 and an empty folder class. A new
        /// instance is built on each call.
        /// </summary>
        public override BrametraFolder GetRootFolder()
        {
            return new CsvFolder(this.DataService, new CsvFolderId(this.DataService, BrametraWellKnownFolderName.MsgFolderRoot, 0)) { FolderClass = "" };
        }

        public override BrametraFolder GetPublicFoldersRoot()
        {
            // There is no public folder tree, so callers must handle null.
            return null;
        }
    }
}
