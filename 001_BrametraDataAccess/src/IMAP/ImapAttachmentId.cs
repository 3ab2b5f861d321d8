using Brametra.DataAccess.Common;
namespace Brametra.DataAccess.IMAP
{
    /// <summary>
    /// Position of an attachment in a message; normal and related items count separately from 0.
    /// </summary>
    internal class ImapAttachmentId : BrametraAttachmentId
    {
        public int AttachIndex { get; private set; }
        public bool IsRelatedItem { get; private set; }

        internal ImapAttachmentId(int attachIndex, bool isRelatedItem = false)
        {
            this.AttachIndex = attachIndex;
            this.IsRelatedItem = isRelatedItem;
        }

        /// <summary>
        /// Gives only the index, so a related item and a normal attachment with the same index
        /// print alike.
        /// </summary>
        public override string ToString()
        {
            return AttachIndex.ToString();
        }
    }
}
