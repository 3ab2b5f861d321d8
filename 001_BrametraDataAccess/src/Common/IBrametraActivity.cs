using System;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// A journal entry that tracks an activity of the user.
    /// </summary>
    interface IBrametraActivity : IBrametraEmailMessage
    {
        string LogType { get; set; }
        string LogTypeDesc { get; set; }
        DateTime? LogStart { get; set; }
        DateTime? LogEnd { get; set; }
        int? LogDuration { get; set; }
    }
}
