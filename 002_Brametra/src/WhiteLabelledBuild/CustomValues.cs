using System;

namespace WhiteLabelledBuild
{
    static class CustomValues
    {
        internal static DateTime BetaDropDate = new DateTime( 2038, 12, 31 );
        internal static string ApplicationName = "BackupAssist 365";     // as shown in title bar
        internal static string ShortApplicationName = "BA365";     // as shown in release header, task manager
        internal static string ApplicationFolder = ".BackupAssist 365";   // name of folder used in address bar
        /// <summary>
        /// Built from ApplicationName, so changing the name changes this folder too.
        /// </summary>
        internal static string ProgramDataApplicationFolder = $"{ApplicationName} v1";   // original release
    }
}
