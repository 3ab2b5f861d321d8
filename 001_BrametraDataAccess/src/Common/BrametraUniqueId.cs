using System;
using System.Xml;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Identifier text with line breaks removed and '/' and '+' both turned into '_'. For example,
    /// "a/b+c" becomes "a_b_c".
    /// </summary>
    public class BrametraUniqueId : BrametraComplexProperty, ICloneable
    {

        private string value_;

        public BrametraUniqueId()
        {
        }

        /// <summary>
        /// A null id throws here. The parameterless constructor leaves the value null, and
        /// GetHashCode then throws.
        /// </summary>
        public BrametraUniqueId(string uniqueId)
        {
            this.value_ = uniqueId.Replace("\r", "").Replace("\n", "").Replace('/', '_').Replace('+', '_');
        }

        #region Compare
        public override bool Equals(object obj)
        {
            if (obj == null) return false;

            BrametraUniqueId p = obj as BrametraUniqueId;
            if ((object)p == null) return false;

            // Equality is ordinal string equality of the normalized values.
            return (value_ == p.value_);
        }

        internal bool Equals(BrametraUniqueId p)
        {
            if ((object)p == null) return false;

            return (value_ == p.value_);
        }

        /// <summary>
        /// Reference check first, so two nulls compare equal; one null against a non-null gives
        /// false.
        /// </summary>
        public static bool operator ==(BrametraUniqueId a, BrametraUniqueId b)
        {
            if (System.Object.ReferenceEquals(a, b))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            return a.value_ == b.value_;
        }

        public static bool operator !=(BrametraUniqueId a, BrametraUniqueId b)
        {
            return !(a == b);
        }

        public override int GetHashCode()
        {
            return value_.GetHashCode();
        }
        #endregion

        internal override void LoadFromXmlNode(XmlNode node)
        {
            // Uses the same normalization as the constructor, so loaded and constructed ids
            // compare the same.
            this.value_ = node.InnerText.Replace("\r", "").Replace("\n", "").Replace('/', '_').Replace('+', '_');
        }

        internal override string SaveToXml(string xmlElementName)
        {
            return BrametraPropertyDefinition.SaveToXml(xmlElementName, this.value_);
        }

        #region IClonable

        public object Clone()
        {
            // The stored value is already normalized, so normalizing it again changes nothing.
            return new BrametraUniqueId(this.value_);
        }

        #endregion IClonable


        // Summary:
        //     Returns a System.String that represents the current System.Object.
        //
        // Returns:
        //     A System.String that represents the current System.Object.
        public override string ToString()
        {
            return this.value_;
        }
    }
}
