// Stands in for the Chilkat library's IMAP session log, implemented on MailKit/MimeKit.
using System;
using System.Text;
using MailKit;

namespace Chilkat
{
    /// <summary>
    /// Collects the IMAP conversation as text while Keep is set: "C: " lines sent by the client,
    /// "S: " lines received from the server. Secrets MailKit points out (passwords, tokens) are
    /// written as "********".
    /// </summary>
    internal class SessionLogger : IProtocolLogger
    {
        private readonly StringBuilder log_ = new StringBuilder();
        private readonly object lock_ = new object();
        private readonly Decoder clientDecoder_ = new UTF8Encoding(false).GetDecoder();
        private readonly Decoder serverDecoder_ = new UTF8Encoding(false).GetDecoder();
        private bool clientMidLine_;
        private bool serverMidLine_;
        private readonly StringBuilder serverLine_ = new StringBuilder();
        private string lastServerLine_ = "";

        public bool Keep
        {
            get; set;
        }

        public IAuthenticationSecretDetector AuthenticationSecretDetector
        {
            get; set;
        }

        public string Text
        {
            get
            {
                lock (lock_)
                {
                    return log_.ToString();
                }
            }
        }

        /// <summary>
        /// The last complete line received from the server, e.g. the tagged "A5 NO ..." reply of
        /// a failed command (kept whether or not the log is kept).
        /// </summary>
        public string LastServerLine
        {
            get
            {
                lock (lock_)
                {
                    return lastServerLine_;
                }
            }
        }

        public void Clear()
        {
            lock (lock_)
            {
                log_.Clear();
            }
        }

        public void LogConnect(Uri uri)
        {
            if (!Keep)
            {
                return;
            }
            lock (lock_)
            {
                log_.Append("Connected to ").Append(uri).Append("\r\n");
                clientMidLine_ = false;
                serverMidLine_ = false;
            }
        }

        public void LogClient(byte[] buffer, int offset, int count)
        {
            if (!Keep)
            {
                return;
            }
            var secrets = AuthenticationSecretDetector == null ? null : AuthenticationSecretDetector.DetectSecrets(buffer, offset, count);
            if (secrets != null && secrets.Count > 0)
            {
                var masked = new byte[count];
                Buffer.BlockCopy(buffer, offset, masked, 0, count);
                var text = new StringBuilder();
                int position = 0;
                foreach (var secret in secrets)
                {
                    int start = secret.StartIndex - offset;
                    text.Append(Encoding.UTF8.GetString(masked, position, start - position));
                    text.Append("********");
                    position = start + secret.Length;
                }
                text.Append(Encoding.UTF8.GetString(masked, position, count - position));
                Append("C: ", text.ToString(), ref clientMidLine_);
                return;
            }
            Append("C: ", Decode(clientDecoder_, buffer, offset, count), ref clientMidLine_);
        }

        public void LogServer(byte[] buffer, int offset, int count)
        {
            string text = Decode(serverDecoder_, buffer, offset, count);
            lock (lock_)
            {
                foreach (char c in text)
                {
                    if (c == '\n')
                    {
                        lastServerLine_ = serverLine_.ToString().TrimEnd('\r');
                        serverLine_.Clear();
                    }
                    else if (serverLine_.Length < 1000)
                    {
                        serverLine_.Append(c);
                    }
                }
            }
            if (!Keep)
            {
                return;
            }
            Append("S: ", text, ref serverMidLine_);
        }

        public void Dispose()
        {
        }

        private static string Decode(Decoder decoder, byte[] buffer, int offset, int count)
        {
            var chars = new char[decoder.GetCharCount(buffer, offset, count)];
            int n = decoder.GetChars(buffer, offset, count, chars, 0);
            return new string(chars, 0, n);
        }

        /// <summary>
        /// Prefixes each new line with the direction marker; a chunk that ends mid-line is
        /// continued by the next chunk without a new prefix.
        /// </summary>
        private void Append(string prefix, string text, ref bool midLine)
        {
            lock (lock_)
            {
                int start = 0;
                while (start < text.Length)
                {
                    if (!midLine)
                    {
                        log_.Append(prefix);
                    }
                    int end = text.IndexOf('\n', start);
                    if (end == -1)
                    {
                        log_.Append(text, start, text.Length - start);
                        midLine = true;
                        break;
                    }
                    log_.Append(text, start, end + 1 - start);
                    midLine = false;
                    start = end + 1;
                }
            }
        }
    }
}
