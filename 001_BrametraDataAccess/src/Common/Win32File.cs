using System.IO;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// The file calls the local-disk destinations use to write item files.
    /// </summary>
    public static class Win32File
    {
        public static bool Exists(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// Writes the text as UTF-8 without byte order mark, replacing an existing file.
        /// </summary>
        public static void WriteAllText(string path, string contents)
        {
            File.WriteAllText(path, contents);
        }
    }
}
