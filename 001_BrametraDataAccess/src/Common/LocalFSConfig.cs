using System;
using System.Text;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// A destination that writes a folder tree under Path, one file per item.
    /// </summary>
    public abstract class LocalFSConfig : BrametraConfig
    {
        protected LocalFSConfig(string path)
        {
            Path = path;
            MinFreeSpace = 100 * 1024 * 1024;
        }

        public string Path { get; private set; }

        /// <summary>
        /// Bytes that must stay free on the disk of Path.
        /// </summary>
        public long MinFreeSpace { get; set; }

        public override bool IsTheSameAccount(BrametraConfig other)
        {
            LocalFSConfig localFSConfig = other as LocalFSConfig;
            return localFSConfig != null
                && string.Equals(Path, localFSConfig.Path, StringComparison.OrdinalIgnoreCase);
        }

        protected override void AppendSettings(StringBuilder sb)
        {
            sb.AppendFormat("Path: {0}\n", Path);
        }
    }
}
