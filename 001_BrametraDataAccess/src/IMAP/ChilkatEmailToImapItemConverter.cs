using Chilkat;
using System;
using System.Linq;
using System.Text;
using Brametra.DataAccess.Common;
namespace Brametra.DataAccess.IMAP
{
    /// <summary>
    /// Turns one fetched Chilkat email into an ImapEmailMessage; each item takes the client's
    /// current UidValidity, so the client must still have that folder selected.
    /// </summary>
    internal class ChilkatEmailToImapItemConverter
    {
        ImapDataService dataService_;
        BrametraLogger logger_;
        ImapClient imapClient_;
        public ChilkatEmailToImapItemConverter(ImapDataService dataService, ImapClient imapClient, BrametraLogger logger)
        {
            this.dataService_ = dataService;
            this.imapClient_ = imapClient;
            this.logger_ = logger;
        }
        public ImapItem Convert(Email email)
        {
            return CreateEmailMessage(email);
        }
        ImapItem CreateEmailMessage(Email email) 
        {
            // Throws if the library UID header is missing or not numeric.
            int imapUid = int.Parse(email.GetHeaderField("ckx-imap-uid"));
            ImapEmailMessage item = new ImapEmailMessage(dataService_, new ImapItemId(this.imapClient_.UidValidity, imapUid), email);
            item.SetProperty(BrametraItemSchema.ItemClass, "IPM.Note");
            item.SetProperty(BrametraItemSchema.Importance, BrametraImportance.Normal);
            item.SetProperty(BrametraItemSchema.Subject, email.Subject);
            item.SetProperty(BrametraItemSchema.Size, email.Size);
            string plainText = email.HasPlainTextBody() ? email.GetPlainTextBody(): null;
            string html = email.HasHtmlBody() ? email.GetHtmlBody() : null;
            BrametraMessageBody body = new BrametraMessageBody(plainText, html);
            item.SetProperty(BrametraItemSchema.Body, body);
            SetRecipients(email, item);
            SetDateTimeProperties(email, item);
            SetupAttachments(email, item);
            ParseHeaderFields(item, email);
            // Unique id is the Message-ID plus the sortable date, e.g. "<a@b>" and 2020-01-02
            // 03:04:05 give "<a@b>2020-01-02T03:04:05"; both must be set, so this runs after the
            // headers and dates.
            if(item.InternetMessageId != null && item.LastModifiedTime.HasValue)
                item.SetProperty(BrametraItemSchema.UniqueId, new BrametraUniqueId(item.InternetMessageId + item.LastModifiedTime.Value.ToString("s")));
            return item;
        }
        /// <summary>
        /// Takes the Date header first, then the server internal date, then the library's own date
        /// string; if all fail, no dates are set.
        /// </summary>
        void SetDateTimeProperties(Email email, ImapEmailMessage item)
        {
            Nullable<DateTime> dateTime = null;
            string dateStr = email.GetHeaderField("Date");
            if (String.IsNullOrEmpty(dateStr) || !InternetMessageDateTime.ParseDateHeader(dateStr, out dateTime))
            {
                dateStr = email.GetHeaderField("ckx-imap-internaldate");
                if (String.IsNullOrEmpty(dateStr) || !InternetMessageDateTime.ParseInternalDate(dateStr, out dateTime))
                    InternetMessageDateTime.ParseDateHeader(email.EmailDateStr, out dateTime);
            }
            if (dateTime.HasValue)
            {
                item.SetProperty(BrametraItemSchema.DateTimeCreated, dateTime.Value);
                item.SetProperty(BrametraItemSchema.LastModifiedTime, dateTime.Value);
                item.SetProperty(BrametraItemSchema.DateTimeSent, dateTime.Value);
            }
        }
        void SetRecipients(Email email, ImapEmailMessage item)
        {
            BrametraEmailAddress fromEmailAddr = new BrametraEmailAddress(email.FromName, email.FromAddress, "SMTP");
            item.SetProperty(BrametraEmailMessageSchema.From, fromEmailAddr);
            // Sender is built from the same From name and address as From.
            BrametraEmailAddress senderEmailAddr = new BrametraEmailAddress(email.FromName, email.FromAddress, "SMTP");
            item.SetProperty(BrametraEmailMessageSchema.Sender, senderEmailAddr);
            BrametraEmailAddressCollection toCollection = new BrametraEmailAddressCollection();
            for (int i = 0; i < email.NumTo; ++i)
            {
                BrametraEmailAddress toEmailAddr = new BrametraEmailAddress(email.GetToName(i), email.GetToAddr(i), "SMTP");
                toCollection.Add(toEmailAddr);
            }
            // To is always set, even empty; Cc and Bcc are set only when present.
            item.SetProperty(BrametraEmailMessageSchema.ToRecipients, toCollection);
            if (email.NumCC > 0)
            {
                BrametraEmailAddressCollection ccCollection = new BrametraEmailAddressCollection();
                for (int i = 0; i < email.NumCC; ++i)
                {
                    BrametraEmailAddress ccEmailAddr = new BrametraEmailAddress(email.GetCcName(i), email.GetCcAddr(i), "SMTP");
                    ccCollection.Add(ccEmailAddr);
                }
                item.SetProperty(BrametraEmailMessageSchema.CcRecipients, ccCollection);
            }
            if (email.NumBcc > 0)
            {
                BrametraEmailAddressCollection bccCollection = new BrametraEmailAddressCollection();
                for (int i = 0; i < email.NumBcc; ++i)
                {
                    BrametraEmailAddress bccEmailAddr = new BrametraEmailAddress(email.GetBccName(i), email.GetBccAddr(i), "SMTP");
                    bccCollection.Add(bccEmailAddr);
                }
                item.SetProperty(BrametraEmailMessageSchema.BccRecipients, bccCollection);
            }
        }
        void SetupAttachments(Email email, ImapEmailMessage item)
        {
            for (int i = 0; i < imapClient_.GetMailNumAttach(email); ++i)
            {
                ImapFileAttachment attachment = new ImapFileAttachment(item, new ImapAttachmentId(i));
                item.Attachments.AddAttachment(attachment);
            }
            // Related items get their own ids flagged as related so their indexes can repeat those
            // of normal attachments.
            for (int i = 0; i < email.NumRelatedItems; ++i)
            {
                ImapFileAttachment attachment = new ImapFileAttachment(item, new ImapAttachmentId(i, true));
                item.Attachments.AddAttachment(attachment);
            }
        }
        void ParseHeaderFields(ImapEmailMessage item, Email email)
        {
            // The library gives IMAP flags as "YES" headers; any other value counts as not set.
            bool readValue = email.GetHeaderField("ckx-imap-seen") == "YES";
            item.IsRead = readValue;
            if (email.GetHeaderField("ckx-imap-flagged") == "YES")
            {
                item.SetProperty(BrametraItemSchema.FlagStatus, BrametraFlagStatus.Flagged);
                item.SetProperty(BrametraItemSchema.FollowupIcon, BrametraFollowupIcon.Red);
            }
            if (email.GetHeaderField("ckx-imap-answered") == "YES")
                item.SetProperty(BrametraItemSchema.IconIndex, BrametraIconIndex.RepliedMail);
            // Forwarded is checked after answered, so a message with both shows the forwarded
            // icon.
            if (email.GetHeaderField("ckx-imap-flags").Contains("$Forwarded"))
                item.SetProperty(BrametraItemSchema.IconIndex, BrametraIconIndex.ForwardedMail);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < email.NumHeaderFields; ++i)
            {
                string name = email.GetHeaderFieldName(i).ToLower();
                switch (name)
                {
                    case "received":
                        ParseReceivedHeader(item, email.GetHeaderFieldValue(i));
                        break;
                    case "message-id":
                        item.SetProperty(BrametraEmailMessageSchema.InternetMessageId, email.GetHeaderFieldValue(i));
                        break;
                    case "thread-topic":
                        item.SetProperty(BrametraEmailMessageSchema.ConversationTopic, email.GetHeaderFieldValue(i));
                        break;
                    case "thread-index":
                        string value = email.GetHeaderFieldValue(i);
                        if (String.IsNullOrEmpty(value))
                            break;
                        // Base64 text must be a multiple of 4 long; other values, and ones that
                        // still fail to decode, are skipped.
                        if (value.Length % 4 != 0)
                            break;
                        try
                        {
                            item.SetProperty(BrametraEmailMessageSchema.ConversationIndex, 
                                new BrametraBinaryProperty(System.Convert.FromBase64String(value)));
                        }
                        catch { }
                        break;
                    case "sensitivity":
                        ParseSensitivityHeader(item, email.GetHeaderFieldValue(i));
                        break;
                    case "x-priority":
                        ParseXPriorityHeader(item, email.GetHeaderFieldValue(i));
                        break;
                    case "references":
                        item.SetProperty(BrametraEmailMessageSchema.References, email.GetHeaderFieldValue(i));
                        break;
                    case "in-reply-to":
                        item.SetProperty(BrametraItemSchema.InReplyTo, email.GetHeaderFieldValue(i));
                        break;
                };
                // Headers added by the library ("ckx-") are kept out of the transport headers;
                // names are stored in lower case.
                if (name.IndexOf("ckx-") != 0)
                    sb.Append($"{name}: {email.GetHeaderFieldValue(i)}\r\n");
            }
            if (sb.Length > 0)
                item.SetProperty(BrametraItemSchema.TransportMessageHeaders, sb.ToString());
        }
        /// <summary>
        /// Checks by digit, e.g. "1 (Highest)" is High and "5 (Lowest)" is Low; low digits are
        /// tested first.
        /// </summary>
        void ParseXPriorityHeader(ImapEmailMessage item, string priority)
        {
            if (priority.Contains("4") || priority.Contains("5"))
                item.Importance = BrametraImportance.Low;
            else if (priority.Contains("2") || priority.Contains("1"))
                item.Importance = BrametraImportance.High;
            else
                item.Importance = BrametraImportance.Normal;
        }
        /// <summary>
        /// Only the exact values are mapped; anything else, including a different case, becomes
        /// Normal.
        /// </summary>
        void ParseSensitivityHeader(BrametraItem item, string sensitivity)
        {
            switch (sensitivity)
            {
                case "Personal":
                    item.Sensitivity = BrametraSensitivity.Personal;
                    break;
                case "Private":
                    item.Sensitivity = BrametraSensitivity.Private;
                    break;
                case "Company-Confidential":
                    item.Sensitivity = BrametraSensitivity.Confidential;
                    break;
                default:
                    item.Sensitivity = BrametraSensitivity.Normal;
                    break;
            }

        }
        /// <summary>
        /// The date follows the last ';', e.g. "... ; Tue, 1 Jan 2019 10:00:00 +0000 (UTC)", with
        /// the bracketed comment dropped before parsing; it is stored in UTC.
        /// </summary>
        void ParseReceivedHeader(ImapEmailMessage item, string headerValue)
        {
            int pos = headerValue.LastIndexOf(';');
            if (pos == -1)
                return;
            string dateText = headerValue.Substring(pos+1, headerValue.Length - pos -1);
            pos = dateText.IndexOf('(');
            if (pos != -1)
                dateText = dateText.Substring(0, pos);
            try
            {
                Nullable<DateTime> dateTime = null;
                if (InternetMessageDateTime.ParseDateHeader(dateText, out dateTime))
                    item.SetProperty(BrametraItemSchema.DateTimeReceived, dateTime.Value.ToUniversalTime());
            }
            catch (Exception ex)
            {
                Exception appException = new Exception("The parsing of header is failed. Header Received: " +
                            (string.IsNullOrEmpty(headerValue) ? "null or empty string." : headerValue), ex);
                logger_.LogError(appException);
            }
        }
    }
}
