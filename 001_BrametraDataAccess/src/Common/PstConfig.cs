using System.Collections.ObjectModel;
using System.Text;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Settings of a PST file, as a source or as a destination.
    /// </summary>
    public class PstConfig : SingleFileConfig
    {
        public PstConfig(string filePath, bool createIfNotExist)
        {
            FilePath = filePath;
            CreateIfNotExist = createIfNotExist;
            DeleteTempAttachmentFiles = true;
            MinFreeSpace = 100 * 1024 * 1024;
        }

        public override string SourceType
        {
            get { return "PST"; }
        }

        public override string FileExtension
        {
            get { return ".pst"; }
        }

        /// <summary>
        /// Display name of the PST root; empty for the name taken from the username.
        /// </summary>
        public string StorageName { get; set; }

        public string PstPassword { get; set; }

        /// <summary>
        /// Folder the public folders file is written to.
        /// </summary>
        public string PublicFoldersPath { get; set; }

        public string NetworkPath { get; set; }

        public string NetworkUsername { get; set; }

        public string NetworkPassword { get; set; }

        public string NetworkDomain { get; set; }

        public bool ReadOnly { get; set; }

        public bool CreateIfNotExist { get; set; }

        public bool CreateReadmeFile { get; set; }

        /// <summary>
        /// The temporary files the attachments are handed to the native library in are deleted
        /// after each item is saved.
        /// </summary>
        public bool DeleteTempAttachmentFiles { get; set; }

        public bool SkipHistoricalItems { get; set; }

        /// <summary>
        /// Bytes that must stay free on the disk of the file.
        /// </summary>
        public long MinFreeSpace { get; set; }

        /// <summary>
        /// The source PST files and the mailboxes they are copied to.
        /// </summary>
        public Collection<TargetMailbox> TargetMailboxes { get; set; }

        protected override void AppendSettings(StringBuilder sb)
        {
            base.AppendSettings(sb);
            sb.AppendFormat("Network path: {0}\n", NetworkPath);
            sb.AppendFormat("Read only: {0}\n", ReadOnly);
            sb.AppendFormat("Create if not exist: {0}\n", CreateIfNotExist);
        }
    }
}
