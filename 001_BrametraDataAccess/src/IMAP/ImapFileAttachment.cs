using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.IMAP
{
   /// <summary>
   /// Only adds the id assignment; everything else comes from the base file attachment.
   /// </summary>
   internal sealed class ImapFileAttachment : BrametraFileAttachment
   {
      public ImapFileAttachment(BrametraItem owner, BrametraAttachmentId id) : base(owner)
      {
         Id = id;
      }
   }
}
