namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Base of the attachment ids. Each data service derives its own id, which only that service
    /// understands.
    /// </summary>
    public abstract class BrametraAttachmentId
    {
        protected BrametraAttachmentId()
        {
        }
    }
}
