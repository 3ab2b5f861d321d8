using System;
using Brametra.DataAccess.Common;
using static Brametra.DataAccess.Common.BrametraWellKnownFolderName;



namespace Brametra.DataAccess.LocalFS
{
    /// <summary>
    /// Holds either a root-relative path or a well-known name; an explicit path always wins.
    /// </summary>
    class LocalFSFolderId : BrametraFolderId
    {
        private String path_;

        public LocalFSFolderId(BrametraDataService dataService, String path)
            : base(dataService)
        {
            path_ = path;
        }

        public LocalFSFolderId(BrametraDataService dataService, BrametraWellKnownFolderName folderName)
            : base(dataService, folderName)
        {
        }

        /// <summary>
        /// Without a path only MsgFolderRoot and Inbox resolve, to "" and "Inbox"; other well-known
        /// names give null, which makes the service's Path.Combine resolve to the root directory.
        /// </summary>
        public String Path
        {
            get
            {
                if (path_ != null)
                {
                    return path_;
                }
                else if (WellknownFolderName != null)
                {
                    if (WellknownFolderName == MsgFolderRoot)
                    {
                        return "";
                    }
                    else if (WellknownFolderName == Inbox)
                    {
                        return "Inbox";
                    }
                }
                return null;
            }
        }
    }
}
