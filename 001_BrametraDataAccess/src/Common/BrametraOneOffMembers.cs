using System;
using System.Linq;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// The one-off members of a contact group (PidLidDistributionListOneOffMembers): one entry id
    /// per member.
    /// </summary>
    public class BrametraOneOffMembers : IBrametraBinaryArrayProperty, ICloneable
    {
        public byte[][] BinaryArray { get; set; }

        public BrametraOneOffMembers()
        {
        }

        public BrametraOneOffMembers(byte[][] binaryArray)
        {
            BinaryArray = binaryArray;
        }

        #region IClonable

        /// <summary>
        /// Each entry is copied, so the clone shares no array with this value.
        /// </summary>
        public object Clone()
        {
            return new BrametraOneOffMembers(BinaryArray != null ? BinaryArray.Select(b => b != null ? (byte[])b.Clone() : null).ToArray() : null);
        }

        #endregion

        #region Compare

        /// <summary>
        /// Equal when both hold the same entries in the same order.
        /// </summary>
        public override bool Equals(object obj)
        {
            BrametraOneOffMembers other = obj as BrametraOneOffMembers;
            if (other == null)
                return false;
            if (BinaryArray == null || other.BinaryArray == null)
                return BinaryArray == other.BinaryArray;
            if (BinaryArray.Length != other.BinaryArray.Length)
                return false;
            for (int i = 0; i < BinaryArray.Length; i++)
            {
                if (!BinaryUtils.AreEqual(BinaryArray[i], other.BinaryArray[i]))
                    return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            return BinaryArray != null ? BinaryArray.Length : 0;
        }

        #endregion
    }
}
