using System;
using System.Reflection;
using Brametra.BusinessLogic;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// The folder was throttled more often than allowed; fpi is the progress of that folder, so
    /// the copier can mark it processed and go on with the others.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class BrametraAttemptLimitReachedForFolder : BrametraException
    {
        public FolderCopyingProgressInformation fpi;

        public BrametraAttemptLimitReachedForFolder(FolderCopyingProgressInformation fpi)
            : base()
        {
            this.fpi = fpi;
        }
    }
}
