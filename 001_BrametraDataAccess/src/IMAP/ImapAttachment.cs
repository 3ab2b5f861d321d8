using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.IMAP
{
    /// <summary>
    /// Attachment metadata only; the id is fixed at construction while the other fields can be set
    /// freely.
    /// </summary>
    internal class ImapAttachment : BrametraAttachment
    {
        BrametraAttachmentId id_;
        public override BrametraAttachmentId Id
        {
            get { return id_; }
        }
        public override string Name
        {
            get; set;
        }
        public override string ContentType
        {
            get; set;
        }
        public override string ContentId
        {
            get; set;
        }
        public override string ContentLocation
        {
            get; set;
        }
        public override bool IsInline
        {
            get; set;
        }
        public ImapAttachment(BrametraItem owner, BrametraAttachmentId id)
            : base(owner)
        {
            id_ = id;
        }
        #region BrametraAttachment implementation
        /// <summary>
        /// Returns null; callers get no copy.
        /// </summary>
        public override object Clone()
        {
            return null;
        }
        #endregion
    }
}
