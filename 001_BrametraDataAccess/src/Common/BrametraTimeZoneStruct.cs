using System;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// The time zone of a recurring appointment as stored in PidLidTimeZoneStruct (TimeZoneStruct
    /// structure of MS-OXOCAL). The blob is kept as it is and copied between data services
    /// unchanged.
    /// </summary>
    public class BrametraTimeZoneStruct : IBrametraBinaryProperty, ICloneable
    {
        public byte[] Binary { get; set; }

        public BrametraTimeZoneStruct()
        {
        }

        public BrametraTimeZoneStruct(byte[] binary)
        {
            Binary = binary;
        }

        #region IClonable

        public object Clone()
        {
            return new BrametraTimeZoneStruct(Binary != null ? (byte[])Binary.Clone() : null);
        }

        #endregion

        #region Compare

        public override bool Equals(object obj)
        {
            BrametraTimeZoneStruct other = obj as BrametraTimeZoneStruct;
            return other != null && BinaryUtils.AreEqual(this.Binary, other.Binary);
        }

        public override int GetHashCode()
        {
            return Binary != null ? Binary.Length : 0;
        }

        #endregion
    }
}
