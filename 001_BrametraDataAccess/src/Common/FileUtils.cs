using System;
using System.IO;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Folders of the program and file name helpers.
    /// </summary>
    public static class FileUtils
    {
        /// <summary>
        /// The log folder under the common application data folder; created when missing.
        /// </summary>
        public static string GetBrametraLogDir()
        {
            string logDir = Path.Combine(
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), WhiteLabelledBuild.CustomValues.ProgramDataApplicationFolder),
                "Logs");
            Directory.CreateDirectory(logDir);
            return logDir;
        }

        /// <summary>
        /// The program's folder for temporary files (attachments handed to native libraries);
        /// created when missing.
        /// </summary>
        public static string GetBrametraTempDir()
        {
            string tempDir = Path.Combine(Path.GetTempPath(), WhiteLabelledBuild.CustomValues.ProgramDataApplicationFolder);
            Directory.CreateDirectory(tempDir);
            return tempDir;
        }

        /// <summary>
        /// Removes the temporary folder with everything in it. A file still in use leaves it in
        /// place; that is not an error.
        /// </summary>
        public static void DeleteTempDir()
        {
            string tempDir = Path.Combine(Path.GetTempPath(), WhiteLabelledBuild.CustomValues.ProgramDataApplicationFolder);
            try
            {
                if (Directory.Exists(tempDir))
                {
                    Directory.Delete(tempDir, true);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        /// <summary>
        /// Replaces every character a file name cannot hold with '_'.
        /// </summary>
        public static string ReplaceInvalidFileNameChars(string fileName)
        {
            char[] invalidChars = Path.GetInvalidFileNameChars();
            char[] chars = fileName.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (Array.IndexOf(invalidChars, chars[i]) >= 0)
                {
                    chars[i] = '_';
                }
            }
            return new string(chars);
        }
    }
}
