using System;
using System.Collections.Generic;
using System.Text;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// A time zone definition as stored in PidLidAppointmentTimeZoneDefinitionStartDisplay and
    /// ...EndDisplay (TimeZoneDefinition structure of MS-OXOCAL). The blob is kept as it is and
    /// parsed into its key name and rules.
    /// </summary>
    public class BrametraTimeZoneDefinition : IBrametraBinaryProperty, ICloneable
    {
        private byte[] binary_;
        private string keyName_;
        private List<TZRule> tzRules_ = new List<TZRule>();

        /// <summary>
        /// Gets the time zone key name, for example "Tokyo Standard Time".
        /// </summary>
        public string KeyName
        {
            get { return this.keyName_; }
        }

        /// <summary>
        /// Gets the rules of the time zone in the order they are stored.
        /// </summary>
        public List<TZRule> TZRules
        {
            get { return this.tzRules_; }
        }

        /// <summary>
        /// Gets or sets the blob; setting it parses the key name and rules again.
        /// </summary>
        public byte[] Binary
        {
            get { return this.binary_; }
            set
            {
                this.binary_ = value;
                Parse();
            }
        }

        public BrametraTimeZoneDefinition()
        {
        }

        public BrametraTimeZoneDefinition(byte[] binary)
        {
            Binary = binary;
        }

        /// <summary>
        /// Layout: MajorVersion (1 byte), MinorVersion (1), cbHeader (2), then a header of cbHeader
        /// bytes - Reserved (2), cchKeyName (2), KeyName (cchKeyName UTF-16 chars, no
        /// terminator), cRules (2) - followed by cRules TZRule structures.
        /// </summary>
        private void Parse()
        {
            this.keyName_ = null;
            this.tzRules_.Clear();
            if (this.binary_ == null)
            {
                return;
            }

            int cbHeader = BitConverter.ToUInt16(this.binary_, 2);
            int cchKeyName = BitConverter.ToUInt16(this.binary_, 6);
            this.keyName_ = Encoding.Unicode.GetString(this.binary_, 8, cchKeyName * 2);
            int cRules = BitConverter.ToUInt16(this.binary_, 8 + cchKeyName * 2);

            int offset = 4 + cbHeader;
            for (int i = 0; i < cRules; i++)
            {
                this.tzRules_.Add(new TZRule(this.binary_, offset));
                offset += TZRule.Size;
            }
        }

        #region IClonable

        public object Clone()
        {
            return new BrametraTimeZoneDefinition(this.binary_ != null ? (byte[])this.binary_.Clone() : null);
        }

        #endregion

        #region Compare

        public override bool Equals(object obj)
        {
            BrametraTimeZoneDefinition other = obj as BrametraTimeZoneDefinition;
            return other != null && BinaryUtils.AreEqual(this.binary_, other.binary_);
        }

        public override int GetHashCode()
        {
            return this.keyName_ != null ? this.keyName_.GetHashCode() : 0;
        }

        #endregion
    }
}
