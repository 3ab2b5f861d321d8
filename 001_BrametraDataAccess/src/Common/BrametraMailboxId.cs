namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Base for mailbox identifiers; the protected constructor means only derived types can be
    /// created.
    /// </summary>
    public abstract class BrametraMailboxId
    {
        protected BrametraMailboxId()
        {
        }
    }
}
