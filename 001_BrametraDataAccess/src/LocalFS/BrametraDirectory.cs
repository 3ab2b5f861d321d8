using System.IO;
using System.Linq;

namespace Brametra.DataAccess.LocalFS
{
    /// <summary>
    /// Directory operations used by the local-disk targets.
    /// </summary>
    internal static class BrametraDirectory
    {
        /// <summary>
        /// Creates the directory and any missing parents; an existing directory is left as is.
        /// </summary>
        internal static void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }
    }

    /// <summary>
    /// A directory on disk; lists its subdirectories and files.
    /// </summary>
    internal class BrametraDirectoryInfo
    {
        private DirectoryInfo directoryInfo_;

        internal BrametraDirectoryInfo(string path)
        {
            directoryInfo_ = new DirectoryInfo(path);
        }

        /// <summary>
        /// The last segment of the path, e.g. "Work" for "backup\\Inbox\\Work".
        /// </summary>
        internal string Name => directoryInfo_.Name;

        internal BrametraDirectoryInfo[] GetDirectories()
        {
            return directoryInfo_.GetDirectories().Select(d => new BrametraDirectoryInfo(d.FullName)).ToArray();
        }

        internal BrametraFileInfo[] GetFiles()
        {
            return directoryInfo_.GetFiles().Select(f => new BrametraFileInfo(f.FullName)).ToArray();
        }
    }

    /// <summary>
    /// A file on disk.
    /// </summary>
    internal class BrametraFileInfo
    {
        private FileInfo fileInfo_;

        internal BrametraFileInfo(string path)
        {
            fileInfo_ = new FileInfo(path);
        }

        internal string Name => fileInfo_.Name;
    }
}
