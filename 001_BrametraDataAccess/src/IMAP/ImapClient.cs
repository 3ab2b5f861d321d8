using Brametra.DataAccess.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace Brametra.DataAccess.IMAP
{
    /// <summary>
    /// Wrapper over one Chilkat IMAP session: every failed call is turned into a typed exception
    /// and the session log is flushed to disk and counted after each call.
    /// </summary>
    internal class ImapClient
    {
        private Chilkat.Imap imap_;
        private bool autoDownloadAttachments_;
        private string sessionLogPath_;
        private long totalBytesReceived_;
        /// <summary>
        /// Used to give each worker thread its own log file name.
        /// </summary>
        private string threadId_ = "";
        private object totalBytesReceivedLock_ = new object();
        private string _capability = "";

        public ImapClient(string threadId)
        {
            threadId_ = threadId;
        }

        /// <summary>
        /// Locked because the total is read from other threads while SaveSessionLog keeps adding to
        /// it.
        /// </summary>
        public long TotalBytesReceived
        {
            get
            {
                long retValue = 0;
                lock (totalBytesReceivedLock_)
                {
                    retValue = totalBytesReceived_;
                }
                return retValue;
            }

            protected set
            {
                lock (totalBytesReceivedLock_)
                {
                    totalBytesReceived_ = value;
                }
            }
        }

        internal string SessionLogPath
        {
            get
            {
                return sessionLogPath_;
            }
            set
            {
                // A null or empty value turns file logging off and leaves DebugLogFilePath as it
                // was.
                if (string.IsNullOrEmpty(value))
                {
                    sessionLogPath_ = value;
                }
                else
                {
                    // Inserts the thread id before the extension, e.g. C:\logs\imap.log with
                    // thread 3 becomes C:\logs\imap-w3.log.
                    sessionLogPath_ = Path.Combine(Path.GetDirectoryName(value), string.Format("{0}-w{1}.log", Path.GetFileNameWithoutExtension(value), threadId_));
                }

                if (!string.IsNullOrEmpty(sessionLogPath_))
                {
                    // Debug log sits beside the session log, e.g. imap-w3-debug.log.
                    DebugLogFilePath = Path.Combine(Path.GetDirectoryName(sessionLogPath_), string.Format("{0}-debug.log", Path.GetFileNameWithoutExtension(sessionLogPath_)));
                }
            }
        }

        internal string DebugLogFilePath
        {
            get;
            set;
        }

        /// <summary>
        /// These pass-through members assume Connect has run; imap_ is null before that and after
        /// Close.
        /// </summary>
        internal string SeparatorChar
        {
            get
            {
                return imap_.SeparatorChar;
            }
        }

        internal int UidValidity
        {
            get
            {
                return imap_.UidValidity;
            }
        }

        public bool AppendSeen
        {
            get
            {
                return imap_.AppendSeen;
            }
            set
            {
                imap_.AppendSeen = value;
            }
        }

        public int AppendUid
        {
            get
            {
                return imap_.AppendUid;
            }
        }

        internal int NumMessages
        {
            get
            {
                return imap_.NumMessages;
            }
        }

        internal bool IsConnected
        {
            get
            {
                return imap_ != null && imap_.IsConnected();
            }
        }

        internal bool IsLoggedIn
        {
            get
            {
                return imap_ != null && imap_.IsLoggedIn();
            }
        }

        public string SelectedMailbox
        {
            get
            {
                return imap_.SelectedMailbox;
            }
        }

        #region Connection Lifecycle

        /// <summary>
        /// Reuses an existing connected object; unlock, settings and the connection itself happen
        /// only when not yet connected.
        /// </summary>
        internal void Connect(string host, int port, string security, int timeout)
        {
            if (imap_ == null)
            {
                imap_ = new Chilkat.Imap();
            }

            if (!imap_.IsConnected())
            {
                UnlockChilkatComponent();
                // Init must run before connecting because it reads DebugLogFilePath and the
                // attachment setting into the new object.
                Init();
                ConnectToServer(host, port, security, timeout);
            }
        }

        private void UnlockChilkatComponent()
        {
            if (!imap_.UnlockComponent("CHILKAT_UNLOCK_CODE"))
            {
                ThrowBrametraException();
            }
        }

        private void Init()
        {
            imap_.AutoDownloadAttachments = this.autoDownloadAttachments_;
            imap_.KeepSessionLog = true;
            imap_.DebugLogFilePath = this.DebugLogFilePath;
            imap_.VerboseLogging = true;
            // Peek mode keeps fetches from setting the Seen flag on source messages.
            imap_.PeekMode = true;
        }

        /// <summary>
        /// Order matters: authentication, then the browser-login alert, then the fixed mapped
        /// messages, then connection errors; anything else becomes a plain BrametraException. This
        /// method always throws.
        /// </summary>
        private void ThrowBrametraException()
        {
            if (IsAuthenticationError(imap_.LastErrorText))
            {
                throw new BrametraAuthenticationException("Invalid username or password.");
            }
            else if (imap_.LastErrorText.Contains("[ALERT] Please log in via your web browser"))
            {
                throw new BrametraGmailInsecureLoginException("Please log in via Gmail source.");
            }
            else
            {
                // Throws by itself when a mapped text matches, so the checks below run only when
                // nothing matched.
                TryToMapError(imap_.LastErrorText);

                if (IsConnectionError(imap_.LastErrorText))
                {
                    throw new BrametraConnectionException(imap_.LastErrorText);
                }
                else
                {
                    throw new BrametraException(imap_.LastErrorText);
                }
            }
        }

        private void TryToMapError(string errorText)
        {
            // Matching is by substring, and the thrown message is the short mapped text instead of
            // the full error text.
            Dictionary<string, string> errorMapping = new Dictionary<string, string>();
            errorMapping.Add("DNS lookup failed", "DNS lookup failed");
            errorMapping.Add("Connection rejected", "Connection rejected");

            foreach(var key in errorMapping.Keys)
            {
                if (errorText.Contains(key))
                {
                    throw new BrametraConnectionException(errorMapping[key]);
                }
            }
        }

        private static bool IsAuthenticationError(string errorText)
        {
            var knownAuthenticationErrors = new[]
            {
                "NO [AUTHENTICATIONFAILED]",
                "NO LOGIN failed",
                "Incorrect username or password",
                "Invalid username or password",
                "Invalid credentials",
                "Authentication failed",
                "Lookup failed"
            };

            foreach (var errout in knownAuthenticationErrors)
            {
                if (errorText.Contains(errout))
                {
                    return true;

                }
            }
            return false;
        }


        private static bool IsConnectionError(string errorText)
        {
            bool retValue = false;

            // Besides socket failures, some server NO replies are listed here so callers treat
            // them like a dropped connection.
            var knownConnectionErrors = new[]
            {
                "Failed to get next response line from IMAP server.",
                "No socket exists for sending.",
                "Socket connection closed.",
                "Socket operation timeout.",
                "Failed to send TLS message.",
                "Not connected to an IMAP server.",
                "DNS lookup failed",
                "NO System Error (Failure)",
                "NO [LIMIT] APPEND Rate limit hit",
                "Failed to get first APPEND response",
                "NO [SERVERBUG] APPEND",
                "NO [SERVERBUG] UID STORE",
                "NO [SERVERBUG] DELETE"
            };

            foreach(var errout in knownConnectionErrors)
            {
                if (errorText.Contains(errout))
                {
                    retValue = true;
                    break;
                }
            }

            return retValue;
        }

        public bool IsTimeoutError()
        {
            return imap_.LastErrorText.Contains("Socket operation timeout.");
        }


        /// <summary>
        /// Unknown security strings fall through to a plain connection with neither TLS option set.
        /// </summary>
        private void ConnectToServer(string host, int port, string security, int timeout)
        {
            switch (security)
            {
                case "STARTTLS":
                    imap_.StartTls = true;
                    imap_.Ssl = false;
                    break;

                case "SSL/TLS":
                    imap_.StartTls = false;
                    imap_.Ssl = true;
                    break;

                case "None":
                default:
                    imap_.StartTls = false;
                    imap_.Ssl = false;
                    break;
            }

            // The same timeout value is applied to both connect and read.
            imap_.ConnectTimeout = timeout;
            imap_.ReadTimeout = timeout;
            imap_.Port = port;
            bool success = imap_.Connect(host);
            if (!success)
            {
                ThrowBrametraException();
            }

            SaveSessionLog();
        }

        internal void LoginUsingNormalPassword(string username, string password)
        {
            bool success = imap_.Login(username, password);
            if (!success)
            {
                ThrowBrametraException();
            }

            SaveSessionLog();

            // Capabilities are captured right after login; HasCapability relies on this.
            Capability();
        }

        internal void LoginUsingOAuth2(string oAuth2BearerToken)
        {
            // A null raw reply, or a tagged NO or BAD reply from the server, counts as failure.
            string reply = imap_.SendRawCommand("AUTHENTICATE XOAUTH2 " + oAuth2BearerToken);
            bool success = reply != null;
            if (!success)
            {
                ThrowBrametraException();
            }

            SaveSessionLog();
            if (IsRejectedReply(reply))
            {
                throw new BrametraAuthenticationException("Invalid or expired OAuth2 token.");
            }
            Capability();
        }

        private static bool IsRejectedReply(string reply)
        {
            var lines = reply.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length == 0)
            {
                return false;
            }
            var parts = lines[lines.Length - 1].Split(' ');
            return parts.Length > 1 && (string.Equals(parts[1], "NO", StringComparison.OrdinalIgnoreCase) || string.Equals(parts[1], "BAD", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Prefers the login reply when it already lists capabilities, saving a round trip. Errors
        /// are swallowed so a failed query leaves an empty or earlier list instead of failing
        /// login.
        /// </summary>
        internal void Capability()
        {
            try
            {
                if (imap_.LastResponse.Contains("CAPABILITY"))
                {
                    _capability = imap_.LastResponse;
                }
                else
                {
                    _capability = imap_.Capability();
                }
            }
            catch (Exception)
            {
            }

            if (_capability == null)
            {
                _capability = "";
            }
        }

        /// <summary>
        /// Substring match against the raw reply text, so a short name can also match inside a
        /// longer capability.
        /// </summary>
        internal bool HasCapability(string name)
        {
            return _capability.Contains(name);
        }

        /// <summary>
        /// Disconnect errors throw before imap_ is cleared, so the object stays in place when
        /// disconnect fails.
        /// </summary>
        internal void Close()
        {
            if (imap_ != null)
            {
                if (imap_.IsConnected())
                {
                    bool success = imap_.Disconnect();
                    if (!success)
                    {
                        ThrowBrametraException();
                    }
                }

                SaveSessionLog();
                imap_ = null;
            }
        }

        /// <summary>
        /// The byte total counts session log characters, not raw socket bytes. The log is cleared
        /// after saving so each exchange is counted and written once.
        /// </summary>
        private void SaveSessionLog()
        {
            if (!string.IsNullOrEmpty(imap_.SessionLog))
            {
                lock (totalBytesReceivedLock_)
                {
                    totalBytesReceived_ += imap_.SessionLog.Length;
                }

                if (!string.IsNullOrEmpty(SessionLogPath))
                {
                    File.AppendAllText(SessionLogPath, imap_.SessionLog);
                }

                imap_.ClearSessionLog();
            }
        }
        #endregion

        #region Mailbox Operations

        internal Chilkat.Mailboxes ListMailboxes(string mailboxName, string wildcardedMailbox)
        {
            // Mailbox names go out modified-UTF-7 encoded with double quotes escaped, as IMAP
            // quoted strings require.
            mailboxName = StringUtils.UTF7Encode(mailboxName);
            mailboxName = mailboxName.Replace("\"", "\\\"");

            Chilkat.Mailboxes retValue = imap_.ListMailboxes(mailboxName, wildcardedMailbox);
            SaveSessionLog();

            if (retValue == null)
            {
                ThrowBrametraException();
            }
            return retValue;
        }

        internal Chilkat.MessageSet Search(string criteria, bool bUid)
        {
            Chilkat.MessageSet retValue = imap_.Search(criteria, bUid);
            // The log is saved before the null check so the failing exchange is still written out.
            SaveSessionLog();

            if (retValue == null)
            {
                ThrowBrametraException();
            }

            return retValue;
        }

        internal bool SelectMailbox(string fullName)
        {
            bool retValue = imap_.SelectMailbox(fullName);
            SaveSessionLog();

            if (!retValue)
            {
                ThrowBrametraException();
            }

            return retValue;
        }

        internal Chilkat.EmailBundle FetchBundle(Chilkat.MessageSet messageSet)
        {
            Chilkat.EmailBundle retValue = imap_.FetchBundle(messageSet);
            SaveSessionLog();

            if (retValue == null)
            {
                ThrowBrametraException();
            }

            return retValue;
        }

        internal Chilkat.Email FetchSingle(int msgId, bool bUid)
        {
            Chilkat.Email retValue = imap_.FetchSingle(msgId, bUid);
            SaveSessionLog();

            if (retValue == null)
            {
                ThrowBrametraException();
            }

            return retValue;
        }

        internal void Expunge()
        {
            // Here the log is saved only on success, because ThrowBrametraException throws first.
            bool success = imap_.Expunge();
            if (!success)
            {
                ThrowBrametraException();
            }

            SaveSessionLog();
        }

        internal void SetFlag(int msgId, bool bUid, string flagName, int value)
        {
            bool success = imap_.SetFlag(msgId, bUid, flagName, value);
            if (!success)
            {
                ThrowBrametraException();
            }

            SaveSessionLog();
        }

        internal void AppendMail(string mailbox, Chilkat.Email email)
        {
            bool success = imap_.AppendMail(mailbox, email);
            if (!success)
            {
                ThrowBrametraException();
            }

            SaveSessionLog();
        }

        internal void SetFlags(Chilkat.MessageSet messageSet, string flagName, int value)
        {
            bool success = imap_.SetFlags(messageSet, flagName, value);
            if (!success)
            {
                ThrowBrametraException();
            }

            SaveSessionLog();
        }

        internal void ExpungeAndClose()
        {
            bool success = imap_.ExpungeAndClose();

            if (!success)
            {
                ThrowBrametraException();
            }

            SaveSessionLog();
        }
        /// <summary>
        /// No log save or error check; a null result goes straight to the caller.
        /// </summary>
        internal Chilkat.MessageSet GetAllUids()
        {
            return imap_.GetAllUids();
        }

        internal void CreateMailbox(string mailbox)
        {
            bool success = imap_.CreateMailbox(mailbox);
            if (!success)
            {
                ThrowBrametraException();
            }

            SaveSessionLog();
        }

        internal void DeleteMailbox(string mailbox)
        {
            bool success = imap_.DeleteMailbox(mailbox);
            if (!success)
            {
                ThrowBrametraException();
            }

            SaveSessionLog();
        }

        #endregion

        #region Attachments

        public bool AutoDownloadAttachments
        {
            get
            {
                return this.autoDownloadAttachments_;
            }
            // Stored even before connecting; Init copies it into the object created by Connect.
            set
            {
                this.autoDownloadAttachments_ = value;
                if (imap_ != null)
                {
                    imap_.AutoDownloadAttachments = value;
                }
            }
        }

        internal string GetMailAttachFilename(Chilkat.Email email, int attachIndex)
        {
            return imap_.GetMailAttachFilename(email, attachIndex);
        }

        internal byte[] FetchAttachmentBytes(Chilkat.Email email, int attachIndex)
        {
            return imap_.FetchAttachmentBytes(email, attachIndex);
        }

        internal int GetMailNumAttach(Chilkat.Email email)
        {
            return imap_.GetMailNumAttach(email);
        }

        #endregion

        /// <summary>
        /// Result is ignored, so a failed NOOP does not throw here.
        /// </summary>
        internal void Noop()
        {
            imap_.Noop();
            SaveSessionLog();
        }

        internal string SendRawCommand(string command)
        {
            var retValue = imap_.SendRawCommand(command);
            SaveSessionLog();

            if (retValue == null)
            {
                ThrowBrametraException();
            }

            return retValue;
        }
    }
}
