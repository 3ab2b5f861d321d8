using System;
using System.Text;

using Brametra.DataAccess.Common;
using Chilkat;
using Brametra.DataAccess.IMAP;
using Brametra.DataAccess.Common.ConversionAlgorithms;

namespace Brametra.DataAccess.LocalFS.Maildir
{
    /// <summary>
    /// Turns a parsed MIME message back into a local item, trying calendar first, then contact,
    /// then plain mail.
    /// </summary>
    internal class ChilkatEmailToLocalFSItemConverter
    {
        private MaildirDataService dataService_;
        private BrametraLogger logger_;

        public ChilkatEmailToLocalFSItemConverter(MaildirDataService dataService, BrametraLogger logger)
        {
            dataService_ = dataService;
            logger_ = logger;
        }

        /// <summary>
        /// Order matters: a message carrying both calendar and vCard data becomes an appointment,
        /// and only messages with neither become IPM.Note items.
        /// </summary>
        public LocalFSItem Convert(Email email)
        {
            LocalFSItem appointment = CreateAppointmentObject(email);
            if (appointment != null)
            {
                return appointment;
            }

            LocalFSItem contact = CreateContactItem(email);
            if (contact != null)
            {
                return contact;
            }

            return CreateEmailMessage(email);
        }

        /// <summary>
        /// Returns null when neither this message nor any attached message has calendar data, or
        /// when conversion throws.
        /// </summary>
        private LocalFSItem CreateAppointmentObject(Email email)
        {
            string subject = email.Subject;

            string iCalendarData = null;
            // check for text/calendar
            for (int i = 0; i < email.NumAlternatives; i++)
            {
                string contentType = email.GetAlternativeContentType(i);
                if (contentType == null) continue;

                // If several text/calendar alternatives exist, the last one wins because the loop
                // keeps overwriting.
                if (contentType == "text/calendar")
                {
                    iCalendarData = email.GetAlternativeBody(i);
                }
            }

            // Attached messages are searched recursively and the first one that converts is
            // returned, so nested calendar data is found at any depth.
            if (String.IsNullOrEmpty(iCalendarData))
            {
                // check the attachments for the iCalendar data
                for (int i = 0; i < email.NumAttachedMessages; i++)
                {
                    Email attachedMessage = email.GetAttachedMessage(i);
                    LocalFSItem po = CreateAppointmentObject(attachedMessage);

                    if (po != null)
                    {
                        return po;
                    }
                }
            }

            if (String.IsNullOrEmpty(iCalendarData))
            {
                return null;
            }

            iCalendarToAppointmentObject converter = new iCalendarToAppointmentObject();
            LocalFSItem item = null;

            // A conversion failure is logged with the raw data and yields null, so the caller
            // falls through to the contact or mail path.
            try
            {
                item = (LocalFSItem)converter.Convert(dataService_, iCalendarData);
            }
            catch (Exception ex)
            {
                logger_.LogDebug(iCalendarData);
                logger_.LogWarning(ex.ToString());
            }
            
            return item;
        }

        /// <summary>
        /// Same search as the appointment path, but for text/x-vcard; null means no usable contact.
        /// </summary>
        private LocalFSItem CreateContactItem(Email email)
        {
            string vCardData = null;
            // check for vcard
            for (int i = 0; i < email.NumAlternatives; i++)
            {
                string contentType = email.GetAlternativeContentType(i);
                if (contentType == null) continue;

                // alternative body contains original vcard data
                if (contentType == "text/x-vcard")
                {
                    vCardData = email.GetAlternativeBody(i);
                }
            }

            if (String.IsNullOrEmpty(vCardData))
            {
                // check the attachments for the vCard data
                for (int i = 0; i < email.NumAttachedMessages; i++)
                {
                    Email attachedMessage = email.GetAttachedMessage(i);
                    LocalFSItem po = CreateContactItem(attachedMessage);

                    if (po != null)
                    {
                        return po;
                    }
                }
            }

            if (String.IsNullOrEmpty(vCardData))
            {
                return null;
            }

            vCardToContact converter = new vCardToContact();
            LocalFSItem item = null;

            try
            {
                item = (LocalFSItem)converter.Convert(dataService_, vCardData);
            }
            catch (Exception ex)
            {
                logger_.LogDebug(vCardData);
                logger_.LogWarning(ex.ToString());
            }

            return item;
        }

        private LocalFSItem CreateEmailMessage(Email email)
        {
            // The cast requires the data service to be a LocalFSDataService, which
            // MaildirDataService is.
            LocalFSItem item = new LocalFSItem((LocalFSDataService) dataService_);

            item.SetProperty(BrametraItemSchema.ItemClass, "IPM.Note");
            // Importance starts as Normal; an X-Priority header parsed later overrides it.
            item.SetProperty(BrametraItemSchema.Importance, BrametraImportance.Normal);
            item.SetProperty(BrametraItemSchema.Subject, email.Subject);

            string plainText = email.HasPlainTextBody() ? email.GetPlainTextBody() : null;
            // we save both html and plain wxt body parts as text
            string html = email.HasHtmlBody() ? email.GetHtmlBody() : null;
            BrametraMessageBody body = new BrametraMessageBody(plainText, html);
            item.SetProperty(BrametraItemSchema.Body, body);

            // Headers are parsed after recipients and dates, so values taken from headers are
            // written last.
            SetRecipients(email, item);
            
            SetDateTimeProperties(email, item);


            // process attachments
            SetupAttachments(email, item);


            // headers processing
            ParseHeaderFields(item, email);

            return item;
        }

        private void SetDateTimeProperties(Email email, LocalFSItem item)
        {
            DateTime? date_time = new DateTime?();
            // Created, modified and sent times all take the Date header; when it does not parse,
            // none of them is set.
            if (InternetMessageDateTime.

                ParseDateHeader(email.EmailDateStr, out date_time))
            {
                // save original date
                if (date_time.HasValue)
                {
                    item.SetProperty(BrametraItemSchema.DateTimeCreated, date_time.Value);
                    item.SetProperty(BrametraItemSchema.LastModifiedTime, date_time.Value);
                    item.SetProperty(BrametraItemSchema.DateTimeSent, date_time.Value);
                }
            }
        }

        /// <summary>
        /// From and Sender both come from the same From header, so a separate Sender header is not
        /// carried over.
        /// </summary>
        private void SetRecipients(Email email,LocalFSItem item)
        {
            BrametraEmailAddress fromAddr =
                new BrametraEmailAddress(email.FromName, email.FromAddress, "SMTP");
            item.SetProperty(BrametraEmailMessageSchema.From, fromAddr);
            BrametraEmailAddress senderAddr =
                new BrametraEmailAddress(email.FromName, email.FromAddress, "SMTP");
            item.SetProperty(BrametraEmailMessageSchema.Sender, senderAddr);

            // save recepients
            BrametraEmailAddressCollection toAddrs = new BrametraEmailAddressCollection();
            for (int i = 0; i < email.NumTo; i++)
            {
                toAddrs.Add

                    (new BrametraEmailAddress(email.GetToName(i), email.GetToAddr(i), "SMTP"));
            }
            item.SetProperty(BrametraEmailMessageSchema.ToRecipients, toAddrs);


            // ccs
            if (email.NumCC > 0)
            {
                BrametraEmailAddressCollection ccAddr = new BrametraEmailAddressCollection();
                for (int i = 0; i < email.NumCC; i++)
                {
                    ccAddr.Add
                        (new BrametraEmailAddress(email.GetCcName(i), email.GetCcAddr(i), "SMTP"));
                }
                item.SetProperty(BrametraEmailMessageSchema.CcRecipients, ccAddr);
            }

            // bccs
            if (email.NumBcc > 0)
            {
                BrametraEmailAddressCollection bccAddr = new BrametraEmailAddressCollection();
                for (int i = 0; i < email.NumBcc; i++)
                {
                    bccAddr.Add
                        (new BrametraEmailAddress(email.GetBccName(i), email.GetBccAddr(i), "SMTP"));
                }
                item.SetProperty(BrametraEmailMessageSchema.BccRecipients, bccAddr);
            }
        }

        /// <summary>
        /// Only index references are stored; attachment content is read later through the
        /// attachment id.
        /// </summary>
        private void SetupAttachments(Email email,LocalFSItem item)
        {
            for (int i = 0; i < email.NumAttachments; i++)
            {
                ImapFileAttachment attachment =
                    new ImapFileAttachment(item,new ImapAttachmentId(i, false));
                item.Attachments.AddAttachment(attachment);
            }
        }

        /// <summary>
        /// Known headers map to properties; every header not starting with "ckx-" is also kept
        /// verbatim in the transport headers.
        /// </summary>
        private void ParseHeaderFields(LocalFSItem item,Email email)
        {
            StringBuilder transportHeaders = new StringBuilder();

            for (int i = 0; i < email.NumHeaderFields; i++)
            {
                string headerName = email.GetHeaderFieldName(i);

                switch (headerName)
                {
                    case "Received":
                        ParseReceivedHeader(item, email.GetHeaderFieldValue(i));
                        break;
                    case "Message-ID":
                        item.SetProperty(BrametraEmailMessageSchema.InternetMessageId, email.GetHeaderFieldValue(i));
                        break;
                    case "Thread-Topic":
                        item.SetProperty(BrametraEmailMessageSchema.ConversationTopic, email.GetHeaderFieldValue(i));
                        break;
                    case "Thread-Index":
                        string headerValue = email.GetHeaderFieldValue(i);
                        // Only values whose length is a multiple of four are decoded, and a bad
                        // encoding is silently skipped, leaving no conversation index.
                        if (String.IsNullOrEmpty(headerValue) || headerValue.Length % 4 != 0)
                        {
                            break;
                        }
                        try
                        {
                            item.SetProperty(BrametraEmailMessageSchema.ConversationIndex,
                                new BrametraBinaryProperty(System.Convert.FromBase64String(headerValue)));
                        }
                        catch { }
                        break;
                    case "Sensitivity":
                        ParseSensitivityHeader(item, email.GetHeaderFieldValue(i));
                        break;
                    case "X-Priority":
                        ParseXPriorityHeader(item, email.GetHeaderFieldValue(i));
                        break;
                    case "References":
                        item.SetProperty(BrametraEmailMessageSchema.References, email.GetHeaderFieldValue(i));
                        break;
                    case "In-Reply-To":
                        item.SetProperty(BrametraItemSchema.InReplyTo, email.GetHeaderFieldValue(i));
                        break;
                }

                // Headers beginning with "ckx-" are dropped from the transport headers; a header
                // that merely contains that text elsewhere is kept.
                if (headerName.IndexOf("ckx-") != 0)
                {
                    transportHeaders.AppendLine(String.Format("{0}: {1}", headerName, email.GetHeaderFieldValue(i)));
                }
            }

            // Transport headers are only set when at least one header survived the filter.
            if (transportHeaders.Length > 0)
            {
                item.SetProperty(BrametraItemSchema.TransportMessageHeaders, transportHeaders.ToString());
            }
                
        }

        /// <summary>
        /// Substring matching: any 4 or 5 gives Low before 1 or 2 is checked, so "1 (Highest)"
        /// gives High but a value holding both 5 and 1 gives Low.
        /// </summary>
        private void ParseXPriorityHeader(LocalFSItem item, string priority)
        {
            if (priority.Contains("4") || priority.Contains("5"))
            {
                item.Importance = BrametraImportance.Low;
            }
            else
                if (priority.Contains("2") || priority.Contains("1"))
            {
                item.Importance = BrametraImportance.High;
            }
            else
            {
                item.Importance = BrametraImportance.Normal;
            }
        }


        /// <summary>
        /// Unknown or missing values fall back to Normal sensitivity.
        /// </summary>
        private void ParseSensitivityHeader(BrametraItem item,string sensitivity)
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
        /// The date follows the last semicolon, and any trailing parenthesised comment is cut off;
        /// for "from a; Tue, 1 Jan 2019 10:00:00 +0000 (UTC)" the text parsed is " Tue, 1 Jan 2019
        /// 10:00:00 +0000 ".
        /// </summary>
        private void ParseReceivedHeader(LocalFSItem item, string headerValue)
        {
            // Received headers without a semicolon carry no date and are ignored.
            int delimiterIndex = headerValue.LastIndexOf(';');
            if (delimiterIndex == -1)
            {
                return;
            }
            string receivedDateString = 
                headerValue.Substring(delimiterIndex + 1, headerValue.Length - delimiterIndex-1);
            
            delimiterIndex = receivedDateString.IndexOf('(');
            if (delimiterIndex != -1)
            {
                receivedDateString = receivedDateString.Substring(0, delimiterIndex);
            }

            try
            {
                DateTime? date = new DateTime?();
                if (InternetMessageDateTime.ParseDateHeader(receivedDateString, out date))
                {
                    // Stored in UTC; with several Received headers, the last one processed wins.
                    item.SetProperty(BrametraItemSchema.DateTimeReceived, date.Value.ToUniversalTime());
                }
            }
            catch (Exception ex)
            {
                Exception exception = new Exception("The parsing of header is failed. Header Received: " 
                    + ((string.IsNullOrEmpty(headerValue))?"null or empty string.":headerValue) ,ex);
                logger_.LogError(exception);
            }
        }
    }
}
