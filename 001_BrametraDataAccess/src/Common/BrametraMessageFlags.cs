using System;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Bits of the message flags (PidTagMessageFlags) tested by BrametraItem.
    /// </summary>
    [Flags]
    public enum BrametraMessageFlags
    {
        None = 0,
        Read = 1,
        Unmodified = 2,
        Submitted = 4,
        Draft = 8,
        FromMe = 0x20,
        Resend = 0x80
    }
}
