// Stands in for the Chilkat library's Imap class, implemented on MailKit/MimeKit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;
using MailKit.Security;
using MimeKit;
using MailKitClient = MailKit.Net.Imap.ImapClient;
using MailKitFolder = MailKit.Net.Imap.ImapFolder;
using MailKitAuthenticationException = MailKit.Security.AuthenticationException;

namespace Chilkat
{
    /// <summary>
    /// One IMAP session. Methods report failure by returning false or null, with the reason in
    /// LastErrorText (reset by each call). Mailbox names are passed and returned decoded; only the
    /// reference given to ListMailboxes arrives modified-UTF-7 encoded.
    /// </summary>
    public class Imap
    {
        private MailKitClient client_;
        private MailKitFolder selected_;
        private readonly SessionLogger sessionLogger_ = new SessionLogger();
        private string lastErrorText_ = "";
        private string lastResponse_ = "";
        private string selectedMailbox_ = "";
        private int port_ = 143;
        private bool ssl_;
        private bool startTls_;
        private int connectTimeout_;
        private int readTimeout_;
        private int appendUid_;
        private int commandCount_;

        #region Settings

        /// <summary>
        /// No licence is held by this replacement, so every unlock code is refused and the
        /// component stays locked.
        /// </summary>
        public bool UnlockComponent(string unlockCode)
        {
            // Chilkat instead accepts any unlock code, starts its trial and returns true; here the
            // answer is always false.
            lastErrorText_ = "UnlockComponent: the component is not unlocked. No licence is held, so the unlock code is not accepted.";
            return false;
        }

        /// <summary>
        /// Fetches always download whole messages, attachments included, so this is only kept.
        /// </summary>
        public bool AutoDownloadAttachments
        {
            get; set;
        }

        public bool KeepSessionLog
        {
            get
            {
                return sessionLogger_.Keep;
            }
            set
            {
                sessionLogger_.Keep = value;
            }
        }

        public string DebugLogFilePath
        {
            // Only stored, and no log file is written here, whereas Chilkat writes its debug log
            // to this path.
            get; set;
        }

        public bool VerboseLogging
        {
            // Only stored, so LastErrorText reads the same either way, whereas Chilkat adds detail
            // when this is set.
            get; set;
        }

        /// <summary>
        /// Fetches read with BODY.PEEK, so the \Seen flag is never set by fetching.
        /// </summary>
        public bool PeekMode
        {
            // Only stored; in Chilkat, PeekMode false (its default) lets fetches mark messages
            // \Seen.
            get; set;
        }

        public bool StartTls
        {
            get
            {
                return startTls_;
            }
            set
            {
                startTls_ = value;
            }
        }

        public bool Ssl
        {
            get
            {
                return ssl_;
            }
            set
            {
                ssl_ = value;
            }
        }

        /// <summary>
        /// Seconds.
        /// </summary>
        public int ConnectTimeout
        {
            get
            {
                return connectTimeout_;
            }
            set
            {
                connectTimeout_ = value;
            }
        }

        /// <summary>
        /// Seconds.
        /// </summary>
        public int ReadTimeout
        {
            get
            {
                return readTimeout_;
            }
            set
            {
                readTimeout_ = value;
            }
        }

        public int Port
        {
            get
            {
                return port_;
            }
            set
            {
                port_ = value;
            }
        }

        public bool AppendSeen
        {
            get; set;
        }

        #endregion

        #region State

        public string LastErrorText
        {
            get
            {
                return lastErrorText_;
            }
        }

        public string LastResponse
        {
            get
            {
                return lastResponse_;
            }
        }

        public string SessionLog
        {
            get
            {
                return sessionLogger_.Text;
            }
        }

        public void ClearSessionLog()
        {
            sessionLogger_.Clear();
        }

        public bool IsConnected()
        {
            return client_ != null && client_.IsConnected;
        }

        public bool IsLoggedIn()
        {
            return client_ != null && client_.IsConnected && client_.IsAuthenticated;
        }

        /// <summary>
        /// The hierarchy separator of the personal namespace, e.g. "/" or ".".
        /// </summary>
        public string SeparatorChar
        {
            get
            {
                if (client_ != null && client_.PersonalNamespaces.Count > 0)
                {
                    return client_.PersonalNamespaces[0].DirectorySeparator.ToString();
                }
                if (client_ != null && client_.Inbox != null && client_.Inbox.DirectorySeparator != '\0')
                {
                    return client_.Inbox.DirectorySeparator.ToString();
                }
                return "/";
            }
        }

        public string SelectedMailbox
        {
            get
            {
                return selected_ != null && selected_.IsOpen ? selectedMailbox_ : "";
            }
        }

        /// <summary>
        /// UIDVALIDITY of the selected mailbox, 0 when none is selected.
        /// </summary>
        public int UidValidity
        {
            get
            {
                return selected_ != null && selected_.IsOpen ? (int)selected_.UidValidity : 0;
            }
        }

        public int NumMessages
        {
            get
            {
                return selected_ != null && selected_.IsOpen ? selected_.Count : 0;
            }
        }

        /// <summary>
        /// UID the server gave the last appended message (UIDPLUS), 0 when it gave none.
        /// </summary>
        public int AppendUid
        {
            get
            {
                return appendUid_;
            }
        }

        #endregion

        #region Connection

        public bool Connect(string hostname)
        {
            lastErrorText_ = "";
            try
            {
                if (client_ != null)
                {
                    client_.Dispose();
                }
                selected_ = null;
                selectedMailbox_ = "";
                client_ = new MailKitClient(sessionLogger_);
                // Server certificates are accepted as they are (self-signed ones included).
                client_.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
                client_.CheckCertificateRevocation = false;
                // One timeout, the larger of the two, covers both connecting and every read,
                // whereas Chilkat applies ConnectTimeout and ReadTimeout separately.
                int timeout = Math.Max(connectTimeout_, readTimeout_);
                if (timeout > 0)
                {
                    client_.Timeout = timeout * 1000;
                }
                var options = ssl_ ? SecureSocketOptions.SslOnConnect : (startTls_ ? SecureSocketOptions.StartTls : SecureSocketOptions.None);
                client_.Connect(hostname, port_, options);
                return true;
            }
            catch (Exception ex)
            {
                SetError("Connect", ex);
                return false;
            }
        }

        public bool Login(string login, string password)
        {
            lastErrorText_ = "";
            try
            {
                // One attempt with PLAIN when offered: every failed attempt costs a server-side
                // delay, and MailKit would otherwise go on through the other mechanisms.
                if (Client.AuthenticationMechanisms.Contains("PLAIN"))
                {
                    client_.Authenticate(new SaslMechanismPlain(login ?? "", password ?? ""));
                }
                else
                {
                    client_.Authenticate(login ?? "", password ?? "");
                }
                lastResponse_ = "";
                return true;
            }
            catch (Exception ex)
            {
                SetError("Login", ex);
                return false;
            }
        }

        /// <summary>
        /// Sends LOGOUT and closes the connection; errors while logging out are ignored.
        /// </summary>
        public bool Disconnect()
        {
            lastErrorText_ = "";
            if (client_ != null)
            {
                try
                {
                    client_.Disconnect(true);
                }
                catch (Exception)
                {
                }
            }
            selected_ = null;
            selectedMailbox_ = "";
            return true;
        }

        /// <summary>
        /// The server's capabilities as a CAPABILITY response line.
        /// </summary>
        public string Capability()
        {
            lastErrorText_ = "";
            try
            {
                // Built from the capabilities MailKit already holds, with no CAPABILITY command
                // sent, so the order and spelling can differ from the server's own reply that
                // Chilkat returns.
                var capabilities = Client.Capabilities.ToString().ToUpperInvariant().Replace(",", "");
                var mechanisms = string.Concat(client_.AuthenticationMechanisms.Select(m => " AUTH=" + m));
                return "* CAPABILITY " + capabilities + mechanisms + "\r\n";
            }
            catch (Exception ex)
            {
                SetError("Capability", ex);
                return null;
            }
        }

        public bool Noop()
        {
            lastErrorText_ = "";
            try
            {
                Client.NoOp();
                return true;
            }
            catch (Exception ex)
            {
                SetError("Noop", ex);
                return false;
            }
        }

        /// <summary>
        /// Two command forms are carried out: "AUTHENTICATE XOAUTH2 &lt;base64&gt;" and
        /// "UID FETCH &lt;set&gt; (UID RFC822.SIZE INTERNALDATE BODY.PEEK[HEADER.FIELDS (...)])"
        /// (any subset of those items). The reply is given as the server's untagged lines followed
        /// by the tagged OK line, without a final CRLF. Anything else fails.
        /// </summary>
        public string SendRawCommand(string rawCommand)
        {
            lastErrorText_ = "";
            string tag = "A" + (++commandCount_).ToString("D3", CultureInfo.InvariantCulture);
            try
            {
                string command = (rawCommand ?? "").Trim();
                string result;
                if (command.StartsWith("AUTHENTICATE ", StringComparison.OrdinalIgnoreCase))
                {
                    result = RawAuthenticate(command, tag);
                }
                else if (command.StartsWith("UID FETCH ", StringComparison.OrdinalIgnoreCase))
                {
                    result = RawUidFetch(command, tag);
                }
                else
                {
                    lastErrorText_ = "SendRawCommand: unsupported raw command: " + command.Split(' ')[0];
                    return null;
                }
                if (result != null)
                {
                    lastResponse_ = result;
                }
                return result;
            }
            catch (Exception ex)
            {
                SetError("SendRawCommand", ex);
                return null;
            }
        }

        #endregion

        #region Mailboxes

        /// <summary>
        /// Lists the mailboxes under the reference ("" for the top level, else a mailbox name plus
        /// the separator, modified-UTF-7 encoded with quotes escaped). An empty or "%" pattern
        /// gives the direct children, "*" all descendants; other patterns are matched against the
        /// name below the reference.
        /// </summary>
        public Mailboxes ListMailboxes(string reference, string wildcardedMailbox)
        {
            lastErrorText_ = "";
            try
            {
                string parentName = ModifiedUtf7.Decode((reference ?? "").Replace("\\\"", "\""));
                string separator = SeparatorChar;
                if (parentName.EndsWith(separator, StringComparison.Ordinal))
                {
                    parentName = parentName.Substring(0, parentName.Length - separator.Length);
                }
                IMailFolder parent = parentName == "" ? Client.GetFolder(client_.PersonalNamespaces[0]) : GetFolder(parentName);

                string pattern = string.IsNullOrEmpty(wildcardedMailbox) ? "%" : wildcardedMailbox;
                var folders = new List<IMailFolder>();
                CollectSubfolders(parent, pattern.IndexOf('*') != -1, folders);

                Regex match = null;
                if (pattern != "%" && pattern != "*")
                {
                    match = new Regex("^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("%", "[^" + Regex.Escape(separator) + "]*") + "$");
                }

                var mailboxes = new Mailboxes();
                foreach (var folder in folders)
                {
                    string relativeName = parentName == "" ? folder.FullName : folder.FullName.Substring(Math.Min(folder.FullName.Length, parentName.Length + separator.Length));
                    if (match == null || match.IsMatch(relativeName))
                    {
                        mailboxes.AddMailbox(folder.FullName, FormatAttributes(folder.Attributes));
                    }
                }
                return mailboxes;
            }
            catch (Exception ex)
            {
                SetError("ListMailboxes", ex);
                return null;
            }
        }

        public bool SelectMailbox(string mailbox)
        {
            lastErrorText_ = "";
            try
            {
                var folder = GetFolder(mailbox);
                folder.Open(FolderAccess.ReadWrite);
                selected_ = folder;
                selectedMailbox_ = mailbox;
                return true;
            }
            catch (Exception ex)
            {
                selected_ = null;
                selectedMailbox_ = "";
                SetError("SelectMailbox", ex);
                return false;
            }
        }

        /// <summary>
        /// Creates the mailbox given by its full name; the part before the last separator must
        /// already exist.
        /// </summary>
        public bool CreateMailbox(string mailbox)
        {
            lastErrorText_ = "";
            try
            {
                string separator = SeparatorChar;
                int index = mailbox.LastIndexOf(separator, StringComparison.Ordinal);
                IMailFolder parent = index < 0 ? Client.GetFolder(client_.PersonalNamespaces[0]) : GetFolder(mailbox.Substring(0, index));
                parent.Create(mailbox.Substring(index < 0 ? 0 : index + separator.Length), true);
                return true;
            }
            catch (Exception ex)
            {
                SetError("CreateMailbox", ex);
                return false;
            }
        }

        public bool DeleteMailbox(string mailbox)
        {
            lastErrorText_ = "";
            try
            {
                var folder = GetFolder(mailbox);
                // The selected mailbox is closed first (without expunging): servers such as
                // Dovecot end the session when the selected mailbox is deleted.
                if (folder == selected_)
                {
                    if (selected_.IsOpen)
                    {
                        selected_.Close(false);
                    }
                    selected_ = null;
                    selectedMailbox_ = "";
                }
                folder.Delete();
                return true;
            }
            catch (Exception ex)
            {
                SetError("DeleteMailbox", ex);
                return false;
            }
        }

        public bool Expunge()
        {
            lastErrorText_ = "";
            try
            {
                Selected.Expunge();
                return true;
            }
            catch (Exception ex)
            {
                SetError("Expunge", ex);
                return false;
            }
        }

        /// <summary>
        /// Expunges and closes the selected mailbox (CLOSE), leaving none selected.
        /// </summary>
        public bool ExpungeAndClose()
        {
            lastErrorText_ = "";
            try
            {
                Selected.Close(true);
                selected_ = null;
                selectedMailbox_ = "";
                return true;
            }
            catch (Exception ex)
            {
                SetError("ExpungeAndClose", ex);
                return false;
            }
        }

        #endregion

        #region Messages

        /// <summary>
        /// Runs the IMAP search criteria (e.g. "UNSEEN", "SINCE 1-Jan-2020 SUBJECT \"x\"") on the
        /// selected mailbox; empty criteria mean ALL.
        /// </summary>
        public MessageSet Search(string criteria, bool bUid)
        {
            lastErrorText_ = "";
            try
            {
                string query = (criteria ?? "").Trim();
                if (query == "")
                {
                    query = "ALL";
                }
                if (query.Any(c => c > 127) && !query.StartsWith("CHARSET ", StringComparison.OrdinalIgnoreCase))
                {
                    query = "CHARSET UTF-8 " + query;
                }
                var uids = Selected.Search(query).UniqueIds;
                return ToMessageSet(uids, bUid);
            }
            catch (Exception ex)
            {
                SetError("Search", ex);
                return null;
            }
        }

        public MessageSet GetAllUids()
        {
            lastErrorText_ = "";
            try
            {
                var uids = Selected.Search(SearchQuery.All);
                return ToMessageSet(uids, true);
            }
            catch (Exception ex)
            {
                SetError("GetAllUids", ex);
                return null;
            }
        }

        /// <summary>
        /// Downloads the whole messages of the set from the selected mailbox, in the set's order.
        /// Each email carries ckx-imap-uid, ckx-imap-internaldate, ckx-imap-seen/-flagged/-answered
        /// (YES/NO) and ckx-imap-flags; a message the server no longer has comes back as an email
        /// with only its ckx-imap-* fields.
        /// </summary>
        public EmailBundle FetchBundle(MessageSet messageSet)
        {
            lastErrorText_ = "";
            try
            {
                var bundle = new EmailBundle();
                foreach (var email in FetchEmails(messageSet.Ids, messageSet.HasUids))
                {
                    bundle.AddEmail(email);
                }
                return bundle;
            }
            catch (Exception ex)
            {
                SetError("FetchBundle", ex);
                return null;
            }
        }

        public Email FetchSingle(int msgId, bool bUid)
        {
            lastErrorText_ = "";
            try
            {
                var email = FetchEmails(new[] { msgId }, bUid).FirstOrDefault();
                if (email == null || email.NumHeaderFields <= email.NumImapFields)
                {
                    lastErrorText_ = "FetchSingle: NO Message " + msgId + " does not exist.";
                    return null;
                }
                return email;
            }
            catch (Exception ex)
            {
                SetError("FetchSingle", ex);
                return null;
            }
        }

        /// <summary>
        /// Flag names with or without the backslash, any case: Seen, Answered, Flagged, Deleted,
        /// Draft; any other name is a keyword. A value of 0 clears the flag.
        /// </summary>
        public bool SetFlag(int msgId, bool bUid, string flagName, int value)
        {
            lastErrorText_ = "";
            try
            {
                var request = FlagsRequest(flagName, value);
                if (bUid)
                {
                    Selected.Store(new List<UniqueId> { new UniqueId((uint)msgId) }, request);
                }
                else
                {
                    Selected.Store(new List<int> { msgId - 1 }, request);
                }
                return true;
            }
            catch (Exception ex)
            {
                SetError("SetFlag", ex);
                return false;
            }
        }

        public bool SetFlags(MessageSet messageSet, string flagName, int value)
        {
            lastErrorText_ = "";
            try
            {
                if (messageSet.Count == 0)
                {
                    return true;
                }
                var request = FlagsRequest(flagName, value);
                if (messageSet.HasUids)
                {
                    Selected.Store(messageSet.Ids.Select(id => new UniqueId((uint)id)).ToList(), request);
                }
                else
                {
                    Selected.Store(messageSet.Ids.Select(id => id - 1).ToList(), request);
                }
                return true;
            }
            catch (Exception ex)
            {
                SetError("SetFlags", ex);
                return false;
            }
        }

        /// <summary>
        /// Uploads the email to the mailbox, \Seen when AppendSeen is set; the Date header, when
        /// present, becomes the internal date.
        /// </summary>
        public bool AppendMail(string mailbox, Email email)
        {
            lastErrorText_ = "";
            appendUid_ = 0;
            try
            {
                var folder = GetFolder(mailbox);
                var message = email.ToMimeMessage();
                var request = new AppendRequest(message, AppendSeen ? MessageFlags.Seen : MessageFlags.None);
                if (message.Headers.Contains(HeaderId.Date) && message.Date.Year >= 1970)
                {
                    request.InternalDate = message.Date;
                }
                var uid = folder.Append(request);
                appendUid_ = uid.HasValue ? (int)uid.Value.Id : 0;
                return true;
            }
            catch (Exception ex)
            {
                SetError("AppendMail", ex);
                return false;
            }
        }

        public int GetMailNumAttach(Email email)
        {
            return email == null ? 0 : email.AttachmentCount;
        }

        public string GetMailAttachFilename(Email email, int attachIndex)
        {
            return email == null ? null : email.GetAttachmentFilename(attachIndex);
        }

        /// <summary>
        /// The attachment's decoded content; emails are fetched whole, so nothing is downloaded.
        /// </summary>
        public byte[] FetchAttachmentBytes(Email email, int attachIndex)
        {
            lastErrorText_ = "";
            byte[] data = email == null ? null : email.GetAttachmentData(attachIndex);
            if (data == null)
            {
                lastErrorText_ = "FetchAttachmentBytes: no attachment at index " + attachIndex;
            }
            return data;
        }

        #endregion

        #region Helpers

        private MailKitClient Client
        {
            get
            {
                if (client_ == null)
                {
                    throw new ServiceNotConnectedException();
                }
                return client_;
            }
        }

        private MailKitFolder Selected
        {
            get
            {
                if (selected_ == null || !selected_.IsOpen)
                {
                    throw new InvalidOperationException("Not in the selected state. No mailbox is selected.");
                }
                return selected_;
            }
        }

        private MailKitFolder GetFolder(string name)
        {
            if (string.Equals(name, "INBOX", StringComparison.OrdinalIgnoreCase))
            {
                return (MailKitFolder)Client.Inbox;
            }
            return (MailKitFolder)Client.GetFolder(name);
        }

        private static void CollectSubfolders(IMailFolder parent, bool recursive, List<IMailFolder> folders)
        {
            foreach (var folder in parent.GetSubfolders(false))
            {
                folders.Add(folder);
                if (recursive && (folder.Attributes & FolderAttributes.HasChildren) != 0)
                {
                    CollectSubfolders(folder, true, folders);
                }
            }
        }

        private static string FormatAttributes(FolderAttributes attributes)
        {
            var names = new List<string>();
            var map = new[]
            {
                new KeyValuePair<FolderAttributes, string>(FolderAttributes.HasChildren, "\\HasChildren"),
                new KeyValuePair<FolderAttributes, string>(FolderAttributes.HasNoChildren, "\\HasNoChildren"),
                new KeyValuePair<FolderAttributes, string>(FolderAttributes.NoInferiors, "\\Noinferiors"),
                new KeyValuePair<FolderAttributes, string>(FolderAttributes.NoSelect, "\\Noselect"),
                new KeyValuePair<FolderAttributes, string>(FolderAttributes.Marked, "\\Marked"),
                new KeyValuePair<FolderAttributes, string>(FolderAttributes.Unmarked, "\\Unmarked"),
                new KeyValuePair<FolderAttributes, string>(FolderAttributes.Subscribed, "\\Subscribed"),
                new KeyValuePair<FolderAttributes, string>(FolderAttributes.Remote, "\\Remote"),
                new KeyValuePair<FolderAttributes, string>(FolderAttributes.NonExistent, "\\NonExistent"),
                new KeyValuePair<FolderAttributes, string>(FolderAttributes.All, "\\All"),
                new KeyValuePair<FolderAttributes, string>(FolderAttributes.Archive, "\\Archive"),
                new KeyValuePair<FolderAttributes, string>(FolderAttributes.Drafts, "\\Drafts"),
                new KeyValuePair<FolderAttributes, string>(FolderAttributes.Flagged, "\\Flagged"),
                new KeyValuePair<FolderAttributes, string>(FolderAttributes.Important, "\\Important"),
                new KeyValuePair<FolderAttributes, string>(FolderAttributes.Junk, "\\Junk"),
                new KeyValuePair<FolderAttributes, string>(FolderAttributes.Sent, "\\Sent"),
                new KeyValuePair<FolderAttributes, string>(FolderAttributes.Trash, "\\Trash")
            };
            foreach (var entry in map)
            {
                if ((attributes & entry.Key) != 0)
                {
                    names.Add(entry.Value);
                }
            }
            return string.Join(" ", names);
        }

        /// <summary>
        /// UIDs as they are, or their sequence numbers (index + 1) when bUid is false.
        /// </summary>
        private MessageSet ToMessageSet(IList<UniqueId> uids, bool bUid)
        {
            var set = new MessageSet();
            set.HasUids = bUid;
            if (bUid)
            {
                foreach (var uid in uids)
                {
                    set.InsertId((int)uid.Id);
                }
            }
            else if (uids.Count > 0)
            {
                foreach (var summary in selected_.Fetch(uids, new FetchRequest(MessageSummaryItems.UniqueId)))
                {
                    set.InsertId(summary.Index + 1);
                }
            }
            return set;
        }

        private static StoreFlagsRequest FlagsRequest(string flagName, int value)
        {
            var action = value != 0 ? StoreAction.Add : StoreAction.Remove;
            string name = (flagName ?? "").TrimStart('\\');
            MessageFlags flag;
            switch (name.ToLowerInvariant())
            {
                case "seen":
                    flag = MessageFlags.Seen;
                    break;
                case "answered":
                    flag = MessageFlags.Answered;
                    break;
                case "flagged":
                    flag = MessageFlags.Flagged;
                    break;
                case "deleted":
                    flag = MessageFlags.Deleted;
                    break;
                case "draft":
                    flag = MessageFlags.Draft;
                    break;
                default:
                    return new StoreFlagsRequest(action, new[] { flagName }) { Silent = true };
            }
            return new StoreFlagsRequest(action, flag) { Silent = true };
        }

        private List<Email> FetchEmails(IList<int> ids, bool bUid)
        {
            var folder = Selected;
            var items = MessageSummaryItems.UniqueId | MessageSummaryItems.Flags | MessageSummaryItems.InternalDate | MessageSummaryItems.Size;
            IList<IMessageSummary> summaries;
            if (bUid)
            {
                summaries = folder.Fetch(ids.Select(id => new UniqueId((uint)id)).ToList(), new FetchRequest(items));
            }
            else
            {
                summaries = folder.Fetch(ids.Where(id => id >= 1 && id <= folder.Count).Select(id => id - 1).ToList(), new FetchRequest(items));
            }

            var emails = new List<Email>();
            foreach (int id in ids)
            {
                var summary = summaries.FirstOrDefault(s => bUid ? s.UniqueId.Id == (uint)id : s.Index == id - 1);
                if (summary == null)
                {
                    // Gone from the server: only the ckx-imap-uid field, so callers can tell.
                    var missing = new Email();
                    missing.AddImapField("ckx-imap-uid", bUid ? id.ToString(CultureInfo.InvariantCulture) : "0");
                    missing.SetServerSize(0);
                    emails.Add(missing);
                    continue;
                }

                MimeMessage message;
                try
                {
                    message = folder.GetMessage(summary.UniqueId);
                }
                catch (MessageNotFoundException)
                {
                    var missing = new Email();
                    missing.AddImapField("ckx-imap-uid", summary.UniqueId.Id.ToString(CultureInfo.InvariantCulture));
                    missing.SetServerSize(0);
                    emails.Add(missing);
                    continue;
                }

                var email = new Email(message);
                var flags = summary.Flags ?? MessageFlags.None;
                email.SetServerSize(summary.Size.HasValue ? (int)summary.Size.Value : 0);
                email.AddImapField("ckx-imap-uid", summary.UniqueId.Id.ToString(CultureInfo.InvariantCulture));
                if (summary.InternalDate.HasValue)
                {
                    email.AddImapField("ckx-imap-internaldate", FormatInternalDate(summary.InternalDate.Value));
                }
                email.AddImapField("ckx-imap-seen", (flags & MessageFlags.Seen) != 0 ? "YES" : "NO");
                email.AddImapField("ckx-imap-flagged", (flags & MessageFlags.Flagged) != 0 ? "YES" : "NO");
                email.AddImapField("ckx-imap-answered", (flags & MessageFlags.Answered) != 0 ? "YES" : "NO");
                email.AddImapField("ckx-imap-flags", FormatFlags(flags, summary.Keywords));
                emails.Add(email);
            }
            return emails;
        }

        /// <summary>
        /// e.g. "\Seen \Answered $Forwarded".
        /// </summary>
        private static string FormatFlags(MessageFlags flags, IEnumerable<string> keywords)
        {
            var names = new List<string>();
            if ((flags & MessageFlags.Seen) != 0) names.Add("\\Seen");
            if ((flags & MessageFlags.Answered) != 0) names.Add("\\Answered");
            if ((flags & MessageFlags.Flagged) != 0) names.Add("\\Flagged");
            if ((flags & MessageFlags.Deleted) != 0) names.Add("\\Deleted");
            if ((flags & MessageFlags.Draft) != 0) names.Add("\\Draft");
            if ((flags & MessageFlags.Recent) != 0) names.Add("\\Recent");
            if (keywords != null)
            {
                names.AddRange(keywords);
            }
            return string.Join(" ", names);
        }

        /// <summary>
        /// INTERNALDATE form, e.g. "05-Mar-2024 14:30:00 +0100".
        /// </summary>
        private static string FormatInternalDate(DateTimeOffset date)
        {
            var offset = date.Offset;
            string sign = offset < TimeSpan.Zero ? "-" : "+";
            offset = offset.Duration();
            return date.ToString("dd-MMM-yyyy HH:mm:ss ", CultureInfo.InvariantCulture) + sign + offset.Hours.ToString("00") + offset.Minutes.ToString("00");
        }

        /// <summary>
        /// AUTHENTICATE &lt;mechanism&gt; &lt;base64 initial response&gt;, sent with SASL-IR.
        /// </summary>
        private string RawAuthenticate(string command, string tag)
        {
            var parts = command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 3)
            {
                lastErrorText_ = "SendRawCommand: AUTHENTICATE needs a mechanism and an initial response.";
                return null;
            }
            byte[] initialResponse;
            try
            {
                initialResponse = Convert.FromBase64String(parts[2]);
            }
            catch (FormatException)
            {
                lastErrorText_ = "SendRawCommand: the AUTHENTICATE initial response is not base64.";
                return null;
            }
            Client.Authenticate(new RawInitialResponseSasl(parts[1].ToUpperInvariant(), initialResponse));
            return tag + " OK " + parts[1].ToUpperInvariant() + " authentication successful";
        }

        /// <summary>
        /// UID FETCH with UID, RFC822.SIZE, INTERNALDATE and BODY.PEEK[HEADER.FIELDS (...)] items,
        /// answered in the server's reply form:
        /// * 1 FETCH (UID 5 RFC822.SIZE 1234 INTERNALDATE "05-Mar-2024 14:30:00 +0100"
        /// BODY[HEADER.FIELDS (DATE MESSAGE-ID)] {n}, the header lines, a blank line and ")".
        /// </summary>
        private string RawUidFetch(string command, string tag)
        {
            var match = Regex.Match(command, @"^UID\s+FETCH\s+(?'set'\S+)\s+\((?'items'.*)\)$", RegexOptions.IgnoreCase);
            UniqueIdSet uids;
            if (!match.Success || !UniqueIdSet.TryParse(match.Groups["set"].Value, out uids))
            {
                lastErrorText_ = "SendRawCommand: BAD Error in IMAP command UID FETCH: Invalid arguments.";
                return null;
            }
            string items = match.Groups["items"].Value;
            var headerMatch = Regex.Match(items, @"BODY(?:\.PEEK)?\[HEADER\.FIELDS\s*\((?'fields'[^)]*)\)\]", RegexOptions.IgnoreCase);
            string rest = Regex.Replace(items, @"BODY(?:\.PEEK)?\[HEADER\.FIELDS\s*\([^)]*\)\]", "", RegexOptions.IgnoreCase);
            var simpleItems = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.ToUpperInvariant()).ToList();
            foreach (var item in simpleItems)
            {
                if (item != "UID" && item != "RFC822.SIZE" && item != "INTERNALDATE")
                {
                    lastErrorText_ = "SendRawCommand: unsupported UID FETCH item: " + item;
                    return null;
                }
            }
            var fields = headerMatch.Success
                ? headerMatch.Groups["fields"].Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList()
                : new List<string>();

            var summaryItems = MessageSummaryItems.UniqueId | MessageSummaryItems.Size | MessageSummaryItems.InternalDate;
            var request = fields.Count > 0 ? new FetchRequest(summaryItems, fields) : new FetchRequest(summaryItems);
            var summaries = Selected.Fetch(uids, request);

            var sb = new StringBuilder();
            foreach (var summary in summaries.OrderBy(s => s.Index))
            {
                sb.Append("* ").Append(summary.Index + 1).Append(" FETCH (UID ").Append(summary.UniqueId.Id);
                if (simpleItems.Contains("RFC822.SIZE") && summary.Size.HasValue)
                {
                    sb.Append(" RFC822.SIZE ").Append(summary.Size.Value);
                }
                if (simpleItems.Contains("INTERNALDATE") && summary.InternalDate.HasValue)
                {
                    sb.Append(" INTERNALDATE \"").Append(FormatInternalDate(summary.InternalDate.Value)).Append('"');
                }
                if (headerMatch.Success)
                {
                    var headerBytes = new MemoryStream();
                    if (summary.Headers != null)
                    {
                        foreach (var header in summary.Headers)
                        {
                            var name = Encoding.ASCII.GetBytes(header.Field + ":");
                            headerBytes.Write(name, 0, name.Length);
                            var raw = header.RawValue;
                            int length = raw.Length;
                            while (length > 0 && (raw[length - 1] == '\n' || raw[length - 1] == '\r'))
                            {
                                --length;
                            }
                            headerBytes.Write(raw, 0, length);
                            headerBytes.Write(new byte[] { (byte)'\r', (byte)'\n' }, 0, 2);
                        }
                    }
                    headerBytes.Write(new byte[] { (byte)'\r', (byte)'\n' }, 0, 2);
                    byte[] block = headerBytes.ToArray();
                    sb.Append(" BODY[HEADER.FIELDS (").Append(string.Join(" ", fields.Select(f => f.ToUpperInvariant()))).Append(")] {").Append(block.Length).Append("}\r\n");
                    sb.Append(Encoding.UTF8.GetString(block));
                }
                sb.Append(")\r\n");
            }
            sb.Append(tag).Append(" OK Fetch completed.");
            return sb.ToString();
        }

        /// <summary>
        /// Puts the failure into LastErrorText in the wording callers look for: "NO
        /// [AUTHENTICATIONFAILED]", "DNS lookup failed", "Connection rejected", "Socket operation
        /// timeout.", "Socket connection closed.", "Failed to get next response line from IMAP
        /// server.", "Not connected to an IMAP server.", "Failed to send TLS message.", or the
        /// server's "NO"/"BAD" reply with the command name.
        /// </summary>
        private void SetError(string method, Exception ex)
        {
            lastErrorText_ = method + ": " + DescribeError(ex);
        }

        private string DescribeError(Exception ex)
        {
            var authentication = ex as MailKitAuthenticationException;
            if (authentication != null)
            {
                if (authentication.Message.Contains("[ALERT] Please log in via your web browser"))
                {
                    return authentication.Message;
                }
                return "NO [AUTHENTICATIONFAILED] " + authentication.Message;
            }

            var socket = FindSocketException(ex);
            if (socket != null)
            {
                switch (socket.SocketErrorCode)
                {
                    case SocketError.HostNotFound:
                    case SocketError.TryAgain:
                    case SocketError.NoData:
                        return "DNS lookup failed: " + socket.Message;
                    case SocketError.ConnectionRefused:
                        return "Connection rejected: " + socket.Message;
                    case SocketError.TimedOut:
                    case SocketError.WouldBlock:
                        // Mono reports a receive timeout as WouldBlock.
                        return "Socket operation timeout. " + socket.Message;
                    default:
                        return "Socket connection closed. " + socket.Message;
                }
            }

            if (ex is TimeoutException || ex is OperationCanceledException)
            {
                return "Socket operation timeout. " + ex.Message;
            }
            if (ex is SslHandshakeException || ex is System.Security.Authentication.AuthenticationException)
            {
                return "Failed to send TLS message. " + ex.Message;
            }
            if (ex is ServiceNotConnectedException)
            {
                return "Not connected to an IMAP server.";
            }
            if (ex is ServiceNotAuthenticatedException)
            {
                return "Not authenticated. " + ex.Message;
            }

            var command = ex as ImapCommandException;
            if (command != null)
            {
                // The server's own reply line without its tag, e.g. "NO [SERVERBUG] ...", keeps
                // the response code that the exception leaves out.
                string line = sessionLogger_.LastServerLine;
                int space = line.IndexOf(' ');
                string reply = space < 0 ? "" : line.Substring(space + 1);
                if (reply.StartsWith("NO", StringComparison.OrdinalIgnoreCase) || reply.StartsWith("BAD", StringComparison.OrdinalIgnoreCase))
                {
                    return reply;
                }
                return command.Response.ToString().ToUpperInvariant() + " " + command.ResponseText;
            }

            var notFound = ex as FolderNotFoundException;
            if (notFound != null)
            {
                return "NO Mailbox doesn't exist: " + notFound.FolderName;
            }

            if (ex is ImapProtocolException)
            {
                return "Failed to get next response line from IMAP server. " + ex.Message;
            }
            if (ex is IOException)
            {
                return "Socket connection closed. " + ex.Message;
            }
            return ex.Message;
        }

        private static SocketException FindSocketException(Exception ex)
        {
            for (var inner = ex; inner != null; inner = inner.InnerException)
            {
                var socket = inner as SocketException;
                if (socket != null)
                {
                    return socket;
                }
            }
            return null;
        }

        #endregion
    }
}
