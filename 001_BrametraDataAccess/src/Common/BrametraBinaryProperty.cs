using System;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// A binary property value such as a search key, a change key or an entry id.
    /// </summary>
    public class BrametraBinaryProperty : IBrametraBinaryProperty, ICloneable
    {
        public byte[] Binary { get; set; }

        public BrametraBinaryProperty()
        {
        }

        public BrametraBinaryProperty(byte[] binary)
        {
            Binary = binary;
        }

        #region IClonable

        /// <summary>
        /// The bytes are copied, so the clone does not share the array.
        /// </summary>
        public object Clone()
        {
            return new BrametraBinaryProperty(Binary != null ? (byte[])Binary.Clone() : null);
        }

        #endregion

        #region Compare

        public override bool Equals(object obj)
        {
            BrametraBinaryProperty other = obj as BrametraBinaryProperty;
            return other != null && BinaryUtils.AreEqual(this.Binary, other.Binary);
        }

        public override int GetHashCode()
        {
            return Binary != null ? Binary.Length : 0;
        }

        #endregion
    }
}
