using System;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// The recurrence of an appointment as stored in PidLidAppointmentRecur
    /// (AppointmentRecurrencePattern structure of MS-OXOCAL). The blob is kept as it is and copied
    /// between data services unchanged.
    /// </summary>
    public class BrametraAppointmentRecurrencePattern : IBrametraBinaryProperty, ICloneable
    {
        public byte[] Binary { get; set; }

        public BrametraAppointmentRecurrencePattern()
        {
        }

        public BrametraAppointmentRecurrencePattern(byte[] binary)
        {
            Binary = binary;
        }

        #region IClonable

        public object Clone()
        {
            return new BrametraAppointmentRecurrencePattern(Binary != null ? (byte[])Binary.Clone() : null);
        }

        #endregion

        #region Compare

        public override bool Equals(object obj)
        {
            BrametraAppointmentRecurrencePattern other = obj as BrametraAppointmentRecurrencePattern;
            return other != null && BinaryUtils.AreEqual(this.Binary, other.Binary);
        }

        public override int GetHashCode()
        {
            return Binary != null ? Binary.Length : 0;
        }

        #endregion
    }
}
