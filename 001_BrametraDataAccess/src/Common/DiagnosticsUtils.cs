using System;
using System.Diagnostics;

namespace Brametra.DataAccess.Common
{
    public static class DiagnosticsUtils
    {
        /// <summary>
        /// Writes the memory the process uses to the debug log.
        /// </summary>
        public static void LogMemoryUsage(BrametraLogger logger)
        {
            // The Process handle is released after reading. GetTotalMemory(false) reports the
            // managed heap without forcing a collection first.
            using (Process process = Process.GetCurrentProcess())
            {
                logger.LogDebug(string.Format("Memory usage: working set {0}, private {1}, managed {2}.",
                    StringUtils.BytesToString(process.WorkingSet64),
                    StringUtils.BytesToString(process.PrivateMemorySize64),
                    StringUtils.BytesToString(GC.GetTotalMemory(false))));
            }
        }
    }
}
