// Stands in for the Chilkat library's Email class, implemented on MailKit/MimeKit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MimeKit;

namespace Chilkat
{
    /// <summary>
    /// One e-mail held as a MimeKit message. An email is either loaded (fetched from the server or
    /// set from MIME bytes) or built: bodies and attachments added by the builder members are
    /// collected and put into one MIME tree when the email is first read or serialized, so they can
    /// be added in any order.
    /// </summary>
    public class Email
    {
        private MimeMessage message_;
        private int size_ = -1;
        private string charset_ = "utf-8";

        // Builder state: the text bodies (plain, html, calendar) become a multipart/alternative
        // when there is more than one, and attachments wrap everything in a multipart/mixed.
        private TextPart plainBody_;
        private TextPart htmlBody_;
        private TextPart calendarBody_;
        private readonly List<MimePart> addedAttachments_ = new List<MimePart>();
        private bool bodyChanged_;

        // The ckx-imap-* fields describing the server copy (UID, flags, internal date); they are
        // listed with the headers but never written out with the MIME.
        private readonly List<KeyValuePair<string, string>> imapFields_ = new List<KeyValuePair<string, string>>();

        // Parts found by scanning the MIME tree; reset whenever the body changes.
        private List<MimeEntity> attachments_;
        private List<MimeEntity> related_;
        private List<MessagePart> attachedMessages_;

        public Email()
        {
            message_ = new MimeMessage();
            // MimeMessage starts with default headers (Date, Message-Id ...); an empty email has
            // none, so copied headers are not doubled.
            message_.Headers.Clear();
        }

        internal Email(MimeMessage message)
        {
            message_ = message;
        }

        #region Headers and addresses

        public string Subject
        {
            get
            {
                return message_.Subject ?? "";
            }
            set
            {
                if (value == null)
                {
                    message_.Headers.RemoveAll(HeaderId.Subject);
                }
                else
                {
                    message_.Subject = value;
                }
            }
        }

        /// <summary>
        /// The size on the server (RFC822.SIZE) for a fetched email, otherwise the size of the MIME
        /// in bytes.
        /// </summary>
        public int Size
        {
            get
            {
                if (size_ >= 0)
                {
                    return size_;
                }
                return ToMimeBytes().Length;
            }
        }

        /// <summary>
        /// In this stub Charset can only be set, unlike Chilkat's Email, whose Charset can also be
        /// read.
        /// </summary>
        public string Charset
        {
            set
            {
                charset_ = string.IsNullOrEmpty(value) ? "utf-8" : value;
            }
        }

        /// <summary>
        /// The Date header as written, or "" when there is none.
        /// </summary>
        public string EmailDateStr
        {
            get
            {
                return message_.Headers[HeaderId.Date] ?? "";
            }
            set
            {
                if (value == null)
                {
                    message_.Headers.RemoveAll(HeaderId.Date);
                }
                else
                {
                    message_.Headers[HeaderId.Date] = value;
                }
            }
        }

        public string FromName
        {
            get
            {
                var from = FirstMailbox(message_.From);
                return from == null ? "" : (from.Name ?? "");
            }
            set
            {
                var from = FirstMailbox(message_.From);
                if (from == null)
                {
                    message_.From.Add(new MailboxAddress(value, ""));
                }
                else
                {
                    from.Name = value;
                }
            }
        }

        public string FromAddress
        {
            get
            {
                var from = FirstMailbox(message_.From);
                return from == null ? "" : (from.Address ?? "");
            }
            set
            {
                var from = FirstMailbox(message_.From);
                if (from == null)
                {
                    AddAddress(message_.From, null, value);
                }
                else
                {
                    try
                    {
                        from.Address = value ?? "";
                    }
                    catch (Exception)
                    {
                        from.Address = "";
                    }
                }
            }
        }

        public int NumTo
        {
            get
            {
                return message_.To.Mailboxes.Count();
            }
        }

        public int NumCC
        {
            get
            {
                return message_.Cc.Mailboxes.Count();
            }
        }

        public int NumBcc
        {
            get
            {
                return message_.Bcc.Mailboxes.Count();
            }
        }

        public string GetToName(int index)
        {
            return AddressName(message_.To, index);
        }

        public string GetToAddr(int index)
        {
            return AddressAddr(message_.To, index);
        }

        public string GetCcName(int index)
        {
            return AddressName(message_.Cc, index);
        }

        public string GetCcAddr(int index)
        {
            return AddressAddr(message_.Cc, index);
        }

        public string GetBccName(int index)
        {
            return AddressName(message_.Bcc, index);
        }

        public string GetBccAddr(int index)
        {
            return AddressAddr(message_.Bcc, index);
        }

        public bool AddTo(string name, string address)
        {
            return AddAddress(message_.To, name, address);
        }

        public bool AddCC(string name, string address)
        {
            return AddAddress(message_.Cc, name, address);
        }

        public bool AddBcc(string name, string address)
        {
            return AddAddress(message_.Bcc, name, address);
        }

        /// <summary>
        /// The message headers followed by those of the top MIME part (Content-*), then the
        /// ckx-imap-* fields of a fetched email.
        /// </summary>
        public int NumHeaderFields
        {
            get
            {
                return AllHeaders().Count + imapFields_.Count;
            }
        }

        public string GetHeaderFieldName(int index)
        {
            var headers = AllHeaders();
            if (index >= 0 && index < headers.Count)
            {
                return headers[index].Field;
            }
            index -= headers.Count;
            if (index >= 0 && index < imapFields_.Count)
            {
                return imapFields_[index].Key;
            }
            return null;
        }

        /// <summary>
        /// The value unfolded and with encoded words decoded.
        /// </summary>
        public string GetHeaderFieldValue(int index)
        {
            var headers = AllHeaders();
            if (index >= 0 && index < headers.Count)
            {
                return headers[index].Value;
            }
            index -= headers.Count;
            if (index >= 0 && index < imapFields_.Count)
            {
                return imapFields_[index].Value;
            }
            return null;
        }

        /// <summary>
        /// First field of that name, case-insensitive; "" when there is none.
        /// </summary>
        public string GetHeaderField(string name)
        {
            foreach (var header in AllHeaders())
            {
                if (string.Equals(header.Field, name, StringComparison.OrdinalIgnoreCase))
                {
                    return header.Value;
                }
            }
            foreach (var field in imapFields_)
            {
                if (string.Equals(field.Key, name, StringComparison.OrdinalIgnoreCase))
                {
                    return field.Value;
                }
            }
            return "";
        }

        /// <summary>
        /// Sets the field, replacing the first one of that name if present.
        /// </summary>
        public void AddHeaderField(string name, string value)
        {
            try
            {
                if (value == null)
                {
                    message_.Headers.RemoveAll(name);
                }
                else
                {
                    message_.Headers[name] = value;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Adds the field after the existing ones, keeping any of the same name (e.g. Received);
        /// a field a message may have only once (Date, From, Subject ...) is replaced instead.
        /// </summary>
        public void AddHeaderField2(string name, string value)
        {
            if (name != null && SingleFields.Contains(name.ToLowerInvariant()))
            {
                AddHeaderField(name, value);
                return;
            }
            try
            {
                message_.Headers.Add(name, value ?? "");
            }
            catch (Exception)
            {
            }
        }

        private static readonly HashSet<string> SingleFields = new HashSet<string>
        {
            "date", "from", "sender", "reply-to", "to", "cc", "bcc", "message-id", "in-reply-to", "references", "subject", "mime-version"
        };

        #endregion

        #region Bodies

        public string Body
        {
            // In this stub Body can only be set, unlike Chilkat's Email, whose Body can also be
            // read.
            set
            {
                plainBody_ = NewTextPart("plain", value);
                bodyChanged_ = true;
            }
        }

        public void SetHtmlBody(string html)
        {
            htmlBody_ = NewTextPart("html", html);
            bodyChanged_ = true;
        }

        public bool AddPlainTextAlternativeBody(string text)
        {
            plainBody_ = NewTextPart("plain", text);
            bodyChanged_ = true;
            return true;
        }

        public bool AddHtmlAlternativeBody(string html)
        {
            htmlBody_ = NewTextPart("html", html);
            bodyChanged_ = true;
            return true;
        }

        public bool AddiCalendarAlternativeBody(string ics, string method)
        {
            calendarBody_ = NewTextPart("calendar", ics);
            if (!string.IsNullOrEmpty(method))
            {
                calendarBody_.ContentType.Parameters["method"] = method;
            }
            bodyChanged_ = true;
            return true;
        }

        public bool HasPlainTextBody()
        {
            Assemble();
            return message_.TextBody != null;
        }

        public string GetPlainTextBody()
        {
            Assemble();
            return message_.TextBody;
        }

        public bool HasHtmlBody()
        {
            Assemble();
            return message_.HtmlBody != null;
        }

        public string GetHtmlBody()
        {
            Assemble();
            return message_.HtmlBody;
        }

        /// <summary>
        /// The parts of the first multipart/alternative in the body; 0 when there is none.
        /// </summary>
        public int NumAlternatives
        {
            get
            {
                var alternative = FindAlternative();
                return alternative == null ? 0 : alternative.Count;
            }
        }

        public string GetAlternativeContentType(int index)
        {
            var alternative = FindAlternative();
            if (alternative == null || index < 0 || index >= alternative.Count)
            {
                return null;
            }
            return alternative[index].ContentType.MimeType;
        }

        public string GetAlternativeBody(int index)
        {
            var alternative = FindAlternative();
            if (alternative == null || index < 0 || index >= alternative.Count)
            {
                return null;
            }
            var entity = alternative[index];
            var related = entity as MultipartRelated;
            if (related != null)
            {
                entity = related.Root;
            }
            var text = entity as TextPart;
            return text == null ? "" : text.Text;
        }

        #endregion

        #region Attachments, related items and attached messages

        public bool AddDataAttachment(string fileName, byte[] data)
        {
            return AddDataAttachment2(fileName, data, MimeTypes.GetMimeType(fileName ?? ""));
        }

        public bool AddDataAttachment2(string fileName, byte[] data, string contentType)
        {
            try
            {
                var part = new MimePart(ContentType.Parse(contentType))
                {
                    Content = new MimeContent(new MemoryStream(data ?? new byte[0])),
                    ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                    ContentTransferEncoding = ContentEncoding.Base64
                };
                if (!string.IsNullOrEmpty(fileName))
                {
                    part.FileName = fileName;
                }
                addedAttachments_.Add(part);
                bodyChanged_ = true;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sets a header of an attachment added by AddDataAttachment/AddDataAttachment2.
        /// </summary>
        public void AddAttachmentHeader(int index, string name, string value)
        {
            if (index < 0 || index >= addedAttachments_.Count || name == null)
            {
                return;
            }
            var part = addedAttachments_[index];
            try
            {
                ContentEncoding encoding;
                if (string.Equals(name, "Content-Transfer-Encoding", StringComparison.OrdinalIgnoreCase) && MimeKit.Utils.MimeUtils.TryParse(value, out encoding))
                {
                    part.ContentTransferEncoding = encoding;
                }
                else
                {
                    part.Headers[name] = value ?? "";
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Parts marked as attachments, named parts, non-text parts and attached messages, outside
        /// multipart/related (whose parts are related items).
        /// </summary>
        public int NumAttachments
        {
            get
            {
                ScanParts();
                return attachments_.Count;
            }
        }

        public string GetAttachmentContentType(int index)
        {
            ScanParts();
            if (index < 0 || index >= attachments_.Count)
            {
                return null;
            }
            return attachments_[index].ContentType.MimeType;
        }

        public int NumRelatedItems
        {
            get
            {
                ScanParts();
                return related_.Count;
            }
        }

        public string GetRelatedFilename(int index)
        {
            var entity = RelatedAt(index);
            return entity == null ? null : PartFileName(entity, index);
        }

        public byte[] GetRelatedData(int index)
        {
            var entity = RelatedAt(index);
            return entity == null ? null : PartData(entity);
        }

        public string GetRelatedContentID(int index)
        {
            var entity = RelatedAt(index);
            return entity == null ? null : (entity.ContentId ?? "");
        }

        public string GetRelatedContentLocation(int index)
        {
            var entity = RelatedAt(index);
            return entity == null ? null : (entity.ContentLocation == null ? "" : entity.ContentLocation.ToString());
        }

        public string GetRelatedContentType(int index)
        {
            var entity = RelatedAt(index);
            return entity == null ? null : entity.ContentType.MimeType;
        }

        public int NumAttachedMessages
        {
            get
            {
                ScanParts();
                return attachedMessages_.Count;
            }
        }

        public Email GetAttachedMessage(int index)
        {
            ScanParts();
            if (index < 0 || index >= attachedMessages_.Count || attachedMessages_[index].Message == null)
            {
                return null;
            }
            return new Email(attachedMessages_[index].Message);
        }

        #endregion

        #region MIME

        /// <summary>
        /// The whole message as MIME text with CRLF line ends.
        /// </summary>
        public string GetMime()
        {
            return Encoding.UTF8.GetString(ToMimeBytes());
        }

        /// <summary>
        /// Replaces the email with the parsed MIME; false when it cannot be parsed.
        /// </summary>
        public bool SetFromMimeBytes(byte[] mime)
        {
            try
            {
                message_ = MimeMessage.Load(new MemoryStream(mime));
            }
            catch (Exception)
            {
                return false;
            }
            plainBody_ = null;
            htmlBody_ = null;
            calendarBody_ = null;
            addedAttachments_.Clear();
            bodyChanged_ = false;
            imapFields_.Clear();
            size_ = -1;
            ResetParts();
            return true;
        }

        #endregion

        #region Internal (used by Imap)

        internal MimeMessage ToMimeMessage()
        {
            Assemble();
            return message_;
        }

        internal byte[] ToMimeBytes()
        {
            Assemble();
            var options = FormatOptions.Default.Clone();
            options.NewLineFormat = NewLineFormat.Dos;
            using (var stream = new MemoryStream())
            {
                message_.WriteTo(options, stream);
                return stream.ToArray();
            }
        }

        internal void SetServerSize(int size)
        {
            size_ = size;
        }

        internal void AddImapField(string name, string value)
        {
            imapFields_.Add(new KeyValuePair<string, string>(name, value));
        }

        internal int NumImapFields
        {
            get
            {
                return imapFields_.Count;
            }
        }

        internal int AttachmentCount
        {
            get
            {
                return NumAttachments;
            }
        }

        internal string GetAttachmentFilename(int index)
        {
            ScanParts();
            if (index < 0 || index >= attachments_.Count)
            {
                return null;
            }
            return PartFileName(attachments_[index], index);
        }

        internal byte[] GetAttachmentData(int index)
        {
            ScanParts();
            if (index < 0 || index >= attachments_.Count)
            {
                return null;
            }
            return PartData(attachments_[index]);
        }

        #endregion

        #region Helpers

        private TextPart NewTextPart(string subtype, string text)
        {
            var part = new TextPart(subtype);
            Encoding encoding;
            try
            {
                encoding = Encoding.GetEncoding(charset_);
            }
            catch (ArgumentException)
            {
                encoding = Encoding.UTF8;
            }
            part.SetText(encoding, text ?? "");
            part.ContentTransferEncoding = part.GetBestEncoding(EncodingConstraint.SevenBit);
            return part;
        }

        /// <summary>
        /// Puts the bodies and attachments collected by the builder members into the message.
        /// </summary>
        private void Assemble()
        {
            if (!bodyChanged_)
            {
                return;
            }
            bodyChanged_ = false;

            var texts = new List<MimeEntity>();
            if (plainBody_ != null)
            {
                texts.Add(plainBody_);
            }
            if (htmlBody_ != null)
            {
                texts.Add(htmlBody_);
            }
            if (calendarBody_ != null)
            {
                texts.Add(calendarBody_);
            }

            MimeEntity body = null;
            if (texts.Count == 1)
            {
                body = texts[0];
            }
            else if (texts.Count > 1)
            {
                var alternative = new MultipartAlternative();
                foreach (var text in texts)
                {
                    alternative.Add(text);
                }
                body = alternative;
            }

            if (addedAttachments_.Count > 0)
            {
                var mixed = new Multipart("mixed");
                if (body != null)
                {
                    mixed.Add(body);
                }
                foreach (var attachment in addedAttachments_)
                {
                    mixed.Add(attachment);
                }
                body = mixed;
            }

            message_.Body = body;
            ResetParts();
        }

        private List<Header> AllHeaders()
        {
            Assemble();
            var headers = message_.Headers.ToList();
            if (message_.Body != null)
            {
                headers.AddRange(message_.Body.Headers);
            }
            return headers;
        }

        private static MailboxAddress FirstMailbox(InternetAddressList list)
        {
            return list.Mailboxes.FirstOrDefault();
        }

        private static string AddressName(InternetAddressList list, int index)
        {
            var mailbox = list.Mailboxes.ElementAtOrDefault(index);
            return mailbox == null ? null : (mailbox.Name ?? "");
        }

        private static string AddressAddr(InternetAddressList list, int index)
        {
            var mailbox = list.Mailboxes.ElementAtOrDefault(index);
            return mailbox == null ? null : (mailbox.Address ?? "");
        }

        /// <summary>
        /// False when there is no address or MimeKit refuses it.
        /// </summary>
        private static bool AddAddress(InternetAddressList list, string name, string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                return false;
            }
            try
            {
                list.Add(new MailboxAddress(name, address));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private MultipartAlternative FindAlternative()
        {
            Assemble();
            return FindAlternative(message_.Body);
        }

        private static MultipartAlternative FindAlternative(MimeEntity entity)
        {
            var alternative = entity as MultipartAlternative;
            if (alternative != null)
            {
                return alternative;
            }
            var multipart = entity as Multipart;
            if (multipart != null)
            {
                foreach (var child in multipart)
                {
                    var found = FindAlternative(child);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        private void ResetParts()
        {
            attachments_ = null;
            related_ = null;
            attachedMessages_ = null;
        }

        private void ScanParts()
        {
            Assemble();
            if (attachments_ != null)
            {
                return;
            }
            attachments_ = new List<MimeEntity>();
            related_ = new List<MimeEntity>();
            attachedMessages_ = new List<MessagePart>();
            if (message_.Body != null)
            {
                Scan(message_.Body);
            }
        }

        private void Scan(MimeEntity entity)
        {
            var related = entity as MultipartRelated;
            if (related != null)
            {
                var root = related.Root;
                foreach (var child in related)
                {
                    if (child == root)
                    {
                        Scan(child);
                    }
                    else
                    {
                        CollectRelated(child);
                    }
                }
                return;
            }

            var multipart = entity as Multipart;
            if (multipart != null)
            {
                foreach (var child in multipart)
                {
                    Scan(child);
                }
                return;
            }

            var messagePart = entity as MessagePart;
            if (messagePart != null)
            {
                attachments_.Add(messagePart);
                attachedMessages_.Add(messagePart);
                return;
            }

            var part = entity as MimePart;
            if (part != null && (part.IsAttachment || !string.IsNullOrEmpty(part.FileName) || !(part is TextPart)))
            {
                attachments_.Add(part);
            }
        }

        private void CollectRelated(MimeEntity entity)
        {
            var multipart = entity as Multipart;
            if (multipart != null)
            {
                foreach (var child in multipart)
                {
                    CollectRelated(child);
                }
                return;
            }
            related_.Add(entity);
        }

        private MimeEntity RelatedAt(int index)
        {
            ScanParts();
            if (index < 0 || index >= related_.Count)
            {
                return null;
            }
            return related_[index];
        }

        /// <summary>
        /// The file name, else the content-type name, else a name made from the index and type
        /// (an attached message is named after its subject).
        /// </summary>
        private static string PartFileName(MimeEntity entity, int index)
        {
            var part = entity as MimePart;
            if (part != null && !string.IsNullOrEmpty(part.FileName))
            {
                return part.FileName;
            }
            if (entity.ContentDisposition != null && !string.IsNullOrEmpty(entity.ContentDisposition.FileName))
            {
                return entity.ContentDisposition.FileName;
            }
            if (!string.IsNullOrEmpty(entity.ContentType.Name))
            {
                return entity.ContentType.Name;
            }
            var messagePart = entity as MessagePart;
            if (messagePart != null)
            {
                string subject = messagePart.Message == null ? null : messagePart.Message.Subject;
                return (string.IsNullOrEmpty(subject) ? "message" : subject) + ".eml";
            }
            string extension;
            if (!MimeTypes.TryGetExtension(entity.ContentType.MimeType, out extension))
            {
                extension = ".dat";
            }
            return "attachment" + (index + 1) + extension;
        }

        private static byte[] PartData(MimeEntity entity)
        {
            using (var stream = new MemoryStream())
            {
                var part = entity as MimePart;
                var messagePart = entity as MessagePart;
                if (part != null && part.Content != null)
                {
                    part.Content.DecodeTo(stream);
                }
                else if (messagePart != null && messagePart.Message != null)
                {
                    messagePart.Message.WriteTo(stream);
                }
                return stream.ToArray();
            }
        }

        #endregion
    }
}
