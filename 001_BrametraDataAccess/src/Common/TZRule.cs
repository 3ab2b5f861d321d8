using System;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// One rule of a time zone definition (TZRule structure of MS-OXOCAL): the biases, in
    /// minutes, that apply from the rule's year on. UTC = local time + bias.
    /// </summary>
    public class TZRule
    {
        /// <summary>
        /// Size of a rule in the time zone definition blob.
        /// </summary>
        internal const int Size = 66;

        /// <summary>
        /// The offset from UTC in minutes.
        /// </summary>
        public int lBias;

        /// <summary>
        /// The offset added to lBias during standard time.
        /// </summary>
        public int lStandardBias;

        /// <summary>
        /// The offset added to lBias during daylight saving time.
        /// </summary>
        public int lDaylightBias;

        /// <summary>
        /// Reads a rule at the given offset of a time zone definition blob. The two SYSTEMTIME
        /// transition dates that close the rule are not read.
        /// </summary>
        internal TZRule(byte[] binary, int offset)
        {
            // MajorVersion, MinorVersion (1 byte each), Reserved (2), TZRule Flags (2), wYear (2)
            // and 14 unused bytes come before the biases.
            lBias = BitConverter.ToInt32(binary, offset + 22);
            lStandardBias = BitConverter.ToInt32(binary, offset + 26);
            lDaylightBias = BitConverter.ToInt32(binary, offset + 30);
        }
    }
}
