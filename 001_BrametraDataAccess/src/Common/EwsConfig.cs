using System;
using System.Text;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Settings of an Exchange Web Services endpoint.
    /// </summary>
    public class EwsConfig : BrametraConfig
    {
        public enum DownloadModes
        {
            DownloadMainMailbox,
            DownloadArchiveMailbox,
            DownloadBothMaiboxes
        }

        private readonly object traceFileLock_ = new object();
        private readonly BrametraOAuth2Credentials ewsOAuth2Credentials_ = new BrametraOAuth2Credentials();
        private readonly BrametraOAuth2Credentials psOAuth2Credentials_ = new BrametraOAuth2Credentials();
        private readonly BrametraOAuth2Credentials graphOAuth2Credentials_ = new BrametraOAuth2Credentials();

        public EwsConfig()
        {
            WorkerThreadRestartTimeInMinutes = 5;
        }

        public override string SourceType
        {
            get { return "EWS"; }
        }

        public string Url { get; set; }

        /// <summary>
        /// Name of an ExchangeVersion value, e.g. "Exchange2013_SP1".
        /// </summary>
        public string Version { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string Domain { get; set; }

        public string UserGuid { get; set; }

        /// <summary>
        /// Mailbox the items are written to when it is not the login's own.
        /// </summary>
        public string TargetMailbox { get; set; }

        public string AppID { get; set; }

        public string EXOModulePath { get; set; }

        public bool TrustAnyCertificate { get; set; }

        public bool DownloadRecoverableItems { get; set; }

        public bool IsRunTime { get; set; }

        public bool MultiUser { get; set; }

        /// <summary>
        /// Request timeout in seconds.
        /// </summary>
        public int Timeout { get; set; }

        public int WorkerThreadNumber { get; set; }

        public int ItemsPerRequest { get; set; }

        public int MaxAttachmentsPerRequest { get; set; }

        /// <summary>
        /// A worker thread that has stopped is started again after this many minutes.
        /// </summary>
        public int WorkerThreadRestartTimeInMinutes { get; set; }

        public DownloadModes DownloadMode { get; set; }

        public BrametraMigrationEndpointKind EndpointKind { get; set; }

        public BrametraHTTPProxySettings HTTPProxy { get; set; }

        public BrametraLDAPSettings LDAPSettings { get; set; }

        /// <summary>
        /// Shared by the trace listeners of all connections, which write one session log.
        /// </summary>
        public object TraceFileLock
        {
            get { return traceFileLock_; }
        }

        public BrametraOAuth2Credentials ewsOAuth2Credentials
        {
            get { return ewsOAuth2Credentials_; }
        }

        public BrametraOAuth2Credentials psOAuth2Credentials
        {
            get { return psOAuth2Credentials_; }
        }

        public BrametraOAuth2Credentials graphOAuth2Credentials
        {
            get { return graphOAuth2Credentials_; }
        }

        /// <summary>
        /// A batch is shared out among the worker threads, ItemsPerRequest items per request.
        /// </summary>
        public override int ItemsPageSize
        {
            get { return ItemsPerRequest * WorkerThreadNumber; }
        }

        public override bool IsTheSameAccount(BrametraConfig other)
        {
            EwsConfig ewsConfig = other as EwsConfig;
            return ewsConfig != null
                && string.Equals(Url, ewsConfig.Url, StringComparison.OrdinalIgnoreCase)
                && string.Equals(Username, ewsConfig.Username, StringComparison.OrdinalIgnoreCase)
                && string.Equals(TargetMailbox ?? "", ewsConfig.TargetMailbox ?? "", StringComparison.OrdinalIgnoreCase);
        }

        protected override void AppendSettings(StringBuilder sb)
        {
            sb.AppendFormat("Url: {0}\n", Url);
            sb.AppendFormat("Version: {0}\n", Version);
            sb.AppendFormat("Username: {0}\n", Username);
            sb.AppendFormat("Target mailbox: {0}\n", TargetMailbox);
            sb.AppendFormat("Endpoint: {0}\n", EndpointKind);
            sb.AppendFormat("Trust any certificate: {0}\n", TrustAnyCertificate);
        }
    }
}
