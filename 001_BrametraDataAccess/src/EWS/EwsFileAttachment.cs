using System;
using System.Linq;
using System.Text;
using Microsoft.Exchange.WebServices.Data;
using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.EWS
{
    /// <summary>
    /// Wraps an EWS file attachment. Several fields are filled only when the requested server
    /// version is later than Exchange 2007 SP1.
    /// </summary>
    internal sealed class EwsFileAttachment : BrametraFileAttachment
    {
        private string fileName_;
        
        internal EwsFileAttachment(BrametraItem owner, FileAttachment attachment) : base(owner)  
        {
            this.Id = new EwsAttachmentId(attachment.Id);
            UpdateFrom(attachment);
        }

        internal void UpdateFrom(FileAttachment attachment)  
        {
            this.Name = attachment.Name;
            this.ContentType = attachment.ContentType;
            this.IniContentId(attachment.ContentId);
            this.ContentLocation = attachment.ContentLocation;
            this.Content = attachment.Content;
            InitLastModifiedTime(attachment);
            InitSize(attachment);
            InitIsInline(attachment);
            InitIsContactPhoto(attachment);
            this.fileName_ = attachment.FileName;
        }

        /// <summary>
        /// Replaces the content with text built from the content template and the attachment name.
        /// A blank name gets a GUID first so the ".txt" name is never empty.
        /// </summary>
        internal void UpdateContent(string content)
        {
            if (String.IsNullOrEmpty(this.Name))
                Name = Guid.NewGuid().ToString();
            Content = Encoding.UTF8.GetBytes(String.Format(content, Name));
            if(!Name.EndsWith(".txt")) 
                Name += ".txt";
            IsInline = false;
            IsContactPhoto = false;
            ContentType = "text/plain";
        }

        /// <summary>
        /// A null ContentId is skipped, so any value already set is kept.
        /// </summary>
        private void IniContentId(string contentId)
        {
            if (contentId != null)
                this.ContentId = contentId;
        }

        /// <summary>
        /// LastModifiedTime is read only on versions later than Exchange 2007 SP1 and otherwise
        /// stays unset.
        /// </summary>
        internal void InitLastModifiedTime(FileAttachment attachment)
        {
            if (((EwsDataService)Owner.DataService).ExchangeService.RequestedServerVersion > ExchangeVersion.Exchange2007_SP1)
                this.LastModifiedTime = attachment.LastModifiedTime;
        }

        /// <summary>
        /// On older versions the size falls back to the loaded content length, or 0 when no content
        /// is present.
        /// </summary>
        internal void InitSize(FileAttachment attachment)
        {
            Size = 0;
            if (((EwsDataService)Owner.DataService).ExchangeService.RequestedServerVersion > ExchangeVersion.Exchange2007_SP1)
                this.Size = attachment.Size;
            else
            {
                if (this.Content != null)
                    this.Size = this.Content.Length;
            }
        }

        /// <summary>
        /// Inline-in-RTF attachments return early and stay non-inline. Otherwise, a ContentId found
        /// in the HTML body marks the attachment inline whatever the server flag says.
        /// </summary>
        internal void InitIsInline(FileAttachment attachment)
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

        /// <summary>
        /// The name check runs last and overrides the server flag, so only "ContactPicture.jpg"
        /// counts as a contact photo.
        /// </summary>
        internal void InitIsContactPhoto(FileAttachment attachment)
        {
            if (((EwsDataService)Owner.DataService).ExchangeService.RequestedServerVersion > ExchangeVersion.Exchange2007_SP1)
                IsContactPhoto = attachment.IsContactPhoto;
            IsContactPhoto = Name == "ContactPicture.jpg";
        }
    }
}
