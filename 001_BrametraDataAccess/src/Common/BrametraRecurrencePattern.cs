using System;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// The recurrence of a task as stored in PidLidTaskRecurrence (RecurrencePattern structure of
    /// MS-OXOCAL). The blob is kept as it is and copied between data services unchanged.
    /// </summary>
    public class BrametraRecurrencePattern : IBrametraBinaryProperty, ICloneable
    {
        public byte[] Binary { get; set; }

        public BrametraRecurrencePattern()
        {
        }

        public BrametraRecurrencePattern(byte[] binary)
        {
            Binary = binary;
        }

        #region IClonable

        public object Clone()
        {
            return new BrametraRecurrencePattern(Binary != null ? (byte[])Binary.Clone() : null);
        }

        #endregion

        #region Compare

        public override bool Equals(object obj)
        {
            BrametraRecurrencePattern other = obj as BrametraRecurrencePattern;
            return other != null && BinaryUtils.AreEqual(this.Binary, other.Binary);
        }

        public override int GetHashCode()
        {
            return Binary != null ? Binary.Length : 0;
        }

        #endregion
    }
}
