using System;
using System.Text;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// A destination that writes one file per mailbox: FolderPath is the folder the files go to,
    /// FilePath the file of the current mailbox, named after the mailbox plus FileExtension.
    /// </summary>
    public abstract class SingleFileConfig : BrametraConfig
    {
        public string FilePath { get; set; }

        public string FolderPath { get; set; }

        /// <summary>
        /// The mailbox the file belongs to.
        /// </summary>
        public string Username { get; set; }

        public abstract string FileExtension { get; }

        public override bool IsTheSameAccount(BrametraConfig other)
        {
            SingleFileConfig singleFileConfig = other as SingleFileConfig;
            return singleFileConfig != null
                && !string.IsNullOrEmpty(FilePath)
                && string.Equals(FilePath, singleFileConfig.FilePath, StringComparison.OrdinalIgnoreCase);
        }

        protected override void AppendSettings(StringBuilder sb)
        {
            sb.AppendFormat("File path: {0}\n", FilePath);
            sb.AppendFormat("Folder path: {0}\n", FolderPath);
        }
    }
}
