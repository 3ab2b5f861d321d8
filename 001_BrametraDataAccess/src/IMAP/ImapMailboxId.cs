using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.IMAP
{
/// <summary>
/// Carries no fields, so every IMAP mailbox id looks the same.
/// </summary>
internal class ImapMailboxId: BrametraMailboxId
{
    public ImapMailboxId()
    {        
    }
}
}
