using System;
using System.Text;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Settings of an IMAP endpoint.
    /// </summary>
    public class ImapConfig : BrametraConfig
    {
        public ImapConfig()
        {
        }

        public override string SourceType
        {
            get { return "IMAP"; }
        }

        /// <summary>
        /// Host name of the server.
        /// </summary>
        public string Url { get; set; }

        public int Port { get; set; }

        /// <summary>
        /// "SSL/TLS", "STARTTLS" or none.
        /// </summary>
        public string Security { get; set; }

        /// <summary>
        /// "Normal" or "OAUTH2".
        /// </summary>
        public string Authentication { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public string AppID { get; set; }

        public string OAuth2BearerToken { get; set; }

        public string OAuth2RefreshToken { get; set; }

        /// <summary>
        /// IMAP accounts have no directory id.
        /// </summary>
        public string UserGuid
        {
            get { return ""; }
        }

        /// <summary>
        /// Request timeout in seconds.
        /// </summary>
        public int Timeout { get; set; }

        public int WorkerThreadNumber { get; set; }

        public int ItemsPerRequest { get; set; }

        public bool ImportContactAndCalendarItems { get; set; }

        public BrametraHTTPProxySettings HTTPProxy { get; set; }

        public BrametraSOCKSProxySettings SOCKSProxy { get; set; }

        /// <summary>
        /// Shows the sign-in URL to the user and returns what the user got back.
        /// </summary>
        public Func<string, string> ProcessOAuth2UrlMethod { get; set; }

        /// <summary>
        /// A batch is shared out among the fetching threads, ItemsPerRequest items per request.
        /// </summary>
        public override int ItemsPageSize
        {
            get { return ItemsPerRequest * WorkerThreadNumber; }
        }

        public override bool IsTheSameAccount(BrametraConfig other)
        {
            ImapConfig imapConfig = other as ImapConfig;
            return imapConfig != null
                && string.Equals(Url, imapConfig.Url, StringComparison.OrdinalIgnoreCase)
                && Port == imapConfig.Port
                && string.Equals(Username, imapConfig.Username, StringComparison.OrdinalIgnoreCase);
        }

        protected override void AppendSettings(StringBuilder sb)
        {
            sb.AppendFormat("Url: {0}\n", Url);
            sb.AppendFormat("Port: {0}\n", Port);
            sb.AppendFormat("Security: {0}\n", Security);
            sb.AppendFormat("Authentication: {0}\n", Authentication);
            sb.AppendFormat("Username: {0}\n", Username);
        }
    }
}
