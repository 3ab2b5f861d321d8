using System;
using System.IO;
using System.Linq;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Disk checks and clean-up for the local-disk targets (LocalFS and PST).
    /// </summary>
    internal static class DiskUtils
    {
        /// <summary>
        /// Throws BrametraDiskIsFullException when the drive holding path has less than
        /// minFreeSpace bytes free. The path does not have to exist yet; an empty path means the
        /// current directory.
        /// </summary>
        internal static void CheckFreeSpace(string path, long minFreeSpace, BrametraLogger logger)
        {
            string fullPath = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path);
            DriveInfo drive = FindDriveFor(fullPath);
            if (drive == null)
            {
                logger?.LogDebug($"No drive found for {fullPath}, free space is not checked.");
                return;
            }

            long freeSpace = drive.AvailableFreeSpace;
            logger?.LogDebug($"Free space on {drive.Name}: {freeSpace} bytes, required: {minFreeSpace} bytes.");
            if (freeSpace < minFreeSpace)
            {
                throw new BrametraDiskIsFullException(string.Format("There is not enough free space on the disk {0}: {1} bytes free, {2} bytes required.", drive.Name, freeSpace, minFreeSpace));
            }
        }

        /// <summary>
        /// The drive whose root is the longest prefix of the path, e.g. "/" or "/tmp" for
        /// "/tmp/backup", or "C:\" for "C:\backup".
        /// </summary>
        private static DriveInfo FindDriveFor(string fullPath)
        {
            StringComparison comparison = Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            return DriveInfo.GetDrives()
                .Where(d => d.IsReady && IsUnder(fullPath, d.RootDirectory.FullName, comparison))
                .OrderByDescending(d => d.RootDirectory.FullName.Length)
                .FirstOrDefault();
        }

        private static bool IsUnder(string fullPath, string root, StringComparison comparison)
        {
            if (!fullPath.StartsWith(root, comparison)) return false;
            return fullPath.Length == root.Length
                || root.EndsWith(Path.DirectorySeparatorChar.ToString())
                || fullPath[root.Length] == Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Deletes the directory with everything in it; read-only files are made writable first.
        /// With contentOnly the directory itself is kept and only emptied.
        /// </summary>
        internal static void DeleteDirectory(string path, bool contentOnly)
        {
            DirectoryInfo dir = new DirectoryInfo(path);
            if (!dir.Exists) return;

            foreach (FileInfo file in dir.GetFiles())
            {
                file.Attributes = FileAttributes.Normal;
                file.Delete();
            }
            foreach (DirectoryInfo subDir in dir.GetDirectories())
            {
                DeleteDirectory(subDir.FullName, false);
            }

            if (!contentOnly)
            {
                dir.Attributes = FileAttributes.Directory;
                dir.Delete(false);
            }
        }
    }
}
