using System;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;
using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.EWS
{
    /// <summary>
    /// Wraps an EWS item attachment and translates its embedded item into the common model.
    /// </summary>
    internal sealed class EwsItemAttachment : BrametraItemAttachment
    {
        internal EwsItemAttachment(BrametraItem owner, ItemAttachment attachment)
            : base(owner)
        {
            this.Id = new EwsAttachmentId(attachment.Id);
            UpdateFrom(attachment);
        }

        internal EwsItemAttachment(BrametraItem owner) : base(owner)
        {
        }

        internal void UpdateFrom(ItemAttachment attachment)
        {
            this.Name = attachment.Name;
            this.ContentType = attachment.ContentType;
            this.ContentId = attachment.ContentId;
            this.ContentLocation = attachment.ContentLocation;
            this.LastModifiedTime = attachment.LastModifiedTime;
            InitSize(attachment);
            InitIsInline(attachment);
            // An attachment loaded without its item leaves Item null instead of failing
            // translation.
            if (attachment.Item == null)
            {
                Item = null;
                return;
            }
            Item = Translater.TranslateItem((EwsDataService)Owner.DataService, attachment.Item);
        }

        /// <summary>
        /// Size stays 0 on Exchange 2007 SP1 and earlier, because no content is available to
        /// measure.
        /// </summary>
        internal void InitSize(ItemAttachment attachment)
        {
            Size = 0;
            if (((EwsDataService)Owner.DataService).ExchangeService.RequestedServerVersion > ExchangeVersion.Exchange2007_SP1)
                this.Size = attachment.Size;
        }

        /// <summary>
        /// Same inline rules as for file attachments: RTF-inline stays false, and a ContentId
        /// referenced in the HTML body forces true.
        /// </summary>
        internal void InitIsInline(ItemAttachment attachment)
        {
            IsInline = false;
            if (((EwsDataService)Owner.DataService).ExchangeService.RequestedServerVersion > ExchangeVersion.Exchange2007_SP1)
            {
                if (IsInlineAttachmentInRtfMessage()) return;
                IsInline = attachment.IsInline;
            }
            if (!String.IsNullOrEmpty(ContentId) && Owner.Body.Html != null && Owner.Body.Html.Contains(ContentId))
                IsInline = true;
        }
    }
}
