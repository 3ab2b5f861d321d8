using System;

namespace Brametra.DataAccess.EWS
{
    /// <summary>
    /// Property set GUIDs for identifying extended properties; only the task set is matched in the
    /// code shown.
    /// </summary>
    internal static class PropertySets
    {
        public static readonly Guid PSETID_Common = new Guid("00062008-0000-0000-C000-000000000046");
        public static readonly Guid PSETID_Appointment = new Guid("00062002-0000-0000-C000-000000000046");
        public static readonly Guid PSETID_Meeting = new Guid("6ED8DA90-450B-101B-98DA-00AA003F1305");
        public static readonly Guid PSETID_Address = new Guid("00062004-0000-0000-C000-000000000046");
        public static readonly Guid PSETID_Note = new Guid("0006200E-0000-0000-C000-000000000046");
        public static readonly Guid PSETID_Task = new Guid("00062003-0000-0000-C000-000000000046");
        public static readonly Guid PSETID_Log = new Guid("0006200A-0000-0000-C000-000000000046");
        /// <summary>
        /// Application-specific property set kept apart from the standard sets above.
        /// </summary>
        public static readonly Guid PSETID_BRAMETRA = new Guid("AAEE6810-EC59-48F0-824D-BCCAA610BBDB");
    }
}
