using System;
using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.EWS
{
    /// <summary>
    /// Identifies a folder by well-known name, by EWS folder id, or by both, optionally with the
    /// mailbox it belongs to.
    /// </summary>
    internal class EwsFolderId : BrametraFolderId
    {
        private Microsoft.Exchange.WebServices.Data.FolderId folderId_;

        private EwsMailbox mailbox_;

        public override BrametraWellKnownFolderName? WellknownFolderName
        {
            get
            {
                // A name set on the base takes priority. Otherwise the name comes from the EWS id,
                // or from a lookup of its unique id in the data service.
                if (base.WellknownFolderName == null)
                {
                    if (folderId_ != null)
                    {
                        if (folderId_.FolderName != null)
                        {
                            return Translater.TranslateWellKnownFolderName(folderId_.FolderName);
                        }
                        else
                        {
                            return ((EwsDataService)this.DataService).GetWellknownNameForUniqueId(folderId_.UniqueId);
                        }

                    }
                }

                return base.WellknownFolderName;
            }
        }

        public Microsoft.Exchange.WebServices.Data.FolderId FolderID
        {
            get
            {
                return folderId_;
            }
        }

        public EwsMailbox Mailbox
        {
            get
            {
                return mailbox_;
            }
        }

        internal EwsFolderId(BrametraDataService dataService, Microsoft.Exchange.WebServices.Data.FolderId folderId, EwsMailbox mailbox = null)
            : base(dataService)
        {
            folderId_ = folderId;
            mailbox_ = mailbox;
        }

        internal EwsFolderId(BrametraDataService dataService, BrametraWellKnownFolderName folderName, EwsMailbox mailbox = null)
            : base(dataService, folderName)
        {
            mailbox_ = mailbox;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            EwsFolderId brametraFolderId = obj as EwsFolderId;
            if (brametraFolderId == null)
            {
                return false;
            }

            // A well-known name decides on its own: when the names differ, or the other id has
            // none, the result is false and the EWS ids are never compared.
            if (this.WellknownFolderName != null)
            {
                if (brametraFolderId.WellknownFolderName != null)
                {
                    if (((BrametraWellKnownFolderName)this.WellknownFolderName).Equals(brametraFolderId.WellknownFolderName))
                    {
                        return true;
                    }
                }
            }
            else if (folderId_ != null)
            {
                // Compares only the EWS folder ids; the mailbox is ignored.
                return folderId_.Equals(brametraFolderId.FolderID);
            }
            else if (base.Equals(brametraFolderId))
            {
                return true;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Follows the same order as Equals so that equal ids hash alike.
            if (this.WellknownFolderName != null)
            {
                return this.WellknownFolderName.GetHashCode();
            }
            else if (folderId_ != null)
            {
                return folderId_.GetHashCode();
            }
            else
            {
                return base.GetHashCode();
            }
        }
    }
}
