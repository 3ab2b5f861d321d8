using Brametra.DataAccess.Common;
using Brametra.DataAccess.EWS;
using Brametra.DataAccess.IMAP;
using Microsoft.Exchange.WebServices.Data;

namespace Brametra.DataAccess.LocalFS
{
    /// <summary>
    /// Adds nothing to the base mailbox id; it only marks ids that belong to the local file system
    /// store.
    /// </summary>
    internal class LocalFSMailboxId : BrametraMailboxId
    {
        public LocalFSMailboxId() : base() { }
    }
}
