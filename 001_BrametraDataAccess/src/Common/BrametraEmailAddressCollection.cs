using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Represents a collection of e-mail addresses, such as the recipients of a message.
    /// </summary>
    public sealed class BrametraEmailAddressCollection : BrametraComplexPropertyCollection<BrametraEmailAddress>, ICloneable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BrametraEmailAddressCollection"/> class.
        /// </summary>
        public BrametraEmailAddressCollection()
        {
        }

        /// <summary>
        /// Adds an e-mail address to the collection.
        /// </summary>
        /// <param name="emailAddress">The e-mail address to add.</param>
        public void Add(BrametraEmailAddress emailAddress)
        {
            base.InternalAdd(emailAddress);
        }

        /// <summary>
        /// Adds e-mail addresses to the collection.
        /// </summary>
        /// <param name="emailAddresses">The e-mail addresses to add.</param>
        public void AddRange(IEnumerable<BrametraEmailAddress> emailAddresses)
        {
            foreach (BrametraEmailAddress emailAddress in emailAddresses)
            {
                Add(emailAddress);
            }
        }

        /// <summary>
        /// Clears the collection.
        /// </summary>
        public void Clear()
        {
            InternalClear();
        }

        #region Xml load/save
        /// <summary>
        /// Loads from XML: each child node becomes an e-mail address, in document order.
        /// </summary>
        /// <param name="node">The node.</param>
        internal override void LoadFromXmlNode(XmlNode node)
        {
            BrametraEmailAddress complexProperty = null;

            foreach (XmlNode childNode in node.ChildNodes)
            {
                complexProperty = new BrametraEmailAddress();
                complexProperty.LoadFromXmlNode(childNode);
                Add(complexProperty);
            }
        }

        /// <summary>
        /// Produce an XML string from a ComplexPropertyCollection object.
        /// </summary>
        /// <param name="xmlElementName">The name of the XML element that represents the ComplexProperty object.</param>
        /// <returns>An XML string.</returns>
        internal override string SaveToXml(string xmlElementName)
        {
            StringBuilder xml = new StringBuilder();

            xml.Append("<" + xmlElementName + ">");

            foreach (BrametraEmailAddress email in Items)
            {
                xml.Append(email.SaveToXml("Mailbox"));
            }

            xml.Append("</" + xmlElementName + ">");

            return xml.ToString();
        }
        #endregion

        #region Object presentation and equality support

        /// <summary>
        /// Entries are joined with "; ". An empty collection gives an empty string.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            foreach (BrametraEmailAddress email in Items)
            {
                sb.Append(email.ToString());
                sb.Append("; ");
            }

            if (sb.Length > 0)
            {
                sb.Remove(sb.Length - 2, 2);
            }

            return sb.ToString();
        }

        /// <summary>
        /// A deep copy: each address is cloned.
        /// </summary>
        public object Clone()
        {
            BrametraEmailAddressCollection collectionClone = new BrametraEmailAddressCollection();
            foreach (BrametraEmailAddress email in Items)
            {
                collectionClone.InternalAdd((BrametraEmailAddress)email.Clone());
            }
            return collectionClone;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            return this.Equals(obj as BrametraEmailAddressCollection);
        }

        /// <summary>
        /// Equality depends on order: the same addresses in a different order are not equal.
        /// </summary>
        public bool Equals(BrametraEmailAddressCollection p)
        {
            if (p == null)
            {
                return false;
            }

            if (Count != p.Count)
            {
                return false;
            }

            for (int i = 0; i < Count; ++i)
            {
                if (!this[i].Equals(p[i]))
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
        #endregion
    }
}
