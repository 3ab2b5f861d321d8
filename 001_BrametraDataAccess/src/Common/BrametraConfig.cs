using System.Text;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Settings of one end of a migration; each data service has its own config type.
    /// </summary>
    public abstract class BrametraConfig
    {
        /// <summary>
        /// The endpoint kinds under the names the front end uses.
        /// </summary>
        public static class EndpointKinds
        {
            public const BrametraMigrationEndpointKind SourceEndpointKind = BrametraMigrationEndpointKind.Source;
            public const BrametraMigrationEndpointKind DestinationEndpointKind = BrametraMigrationEndpointKind.Destination;
        }

        protected BrametraConfig()
        {
            ItemsMaxTotalSize = 100 * 1024 * 1024;
        }

        /// <summary>
        /// Names the kind of service in the log file name.
        /// </summary>
        public abstract string SourceType { get; }

        public bool SkipOverReadingErrors { get; set; }

        public bool SkipOverSavingErrors { get; set; }

        /// <summary>
        /// The destination is emptied when it is opened; the copier resets it after the first
        /// mailbox.
        /// </summary>
        public bool ClearDestination { get; set; }

        public bool DeleteItemsMissingOnSource { get; set; }

        public bool EnableSessionLog { get; set; }

        /// <summary>
        /// File the protocol session is written to; empty for no session log.
        /// </summary>
        public string SessionLogPath { get; set; }

        public string SupportCompany { get; set; }

        public BrametraSimpleSearchFilter SimpleSearchFilter { get; set; }

        public BrametraRestoreFolderMappingOptions RestoreFolderMappingOptions { get; set; }

        /// <summary>
        /// Most items read from the source in one batch.
        /// </summary>
        public virtual int ItemsPageSize
        {
            get { return 100; }
        }

        /// <summary>
        /// Items listed per FindItems call.
        /// </summary>
        public virtual int FindItemsPageSize
        {
            get { return 1000; }
        }

        /// <summary>
        /// Items handed to the destination in one CopyItems call.
        /// </summary>
        public virtual int NumberOfItemsToSaveAtOnce
        {
            get { return 10; }
        }

        /// <summary>
        /// Most bytes read from the source in one batch; 100 MB unless the settings say otherwise.
        /// </summary>
        public long ItemsMaxTotalSize { get; set; }

        /// <summary>
        /// True when the other config addresses the same account, so that a copy would read and
        /// write the same data.
        /// </summary>
        public virtual bool IsTheSameAccount(BrametraConfig other)
        {
            return false;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Type: {0}\n", SourceType);
            AppendSettings(sb);
            sb.AppendFormat("Skip over reading errors: {0}\n", SkipOverReadingErrors);
            sb.AppendFormat("Skip over saving errors: {0}\n", SkipOverSavingErrors);
            sb.AppendFormat("Clear destination: {0}\n", ClearDestination);
            sb.AppendFormat("Delete items missing on source: {0}\n", DeleteItemsMissingOnSource);
            sb.AppendFormat("Session log: {0}\n", EnableSessionLog);
            return sb.ToString();
        }

        /// <summary>
        /// Adds the settings of the config type to ToString; passwords and tokens are left out.
        /// </summary>
        protected virtual void AppendSettings(StringBuilder sb)
        {
        }
    }
}
