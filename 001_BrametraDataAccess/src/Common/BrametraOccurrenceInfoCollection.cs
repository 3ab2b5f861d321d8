using System;
using System.Text;
using System.Xml;
using System.Collections.Generic;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Represents a collection of OccurrenceInfo. This class cannot be inherited.
    /// </summary>
    public sealed class BrametraOccurrenceInfoCollection : BrametraComplexPropertyCollection<BrametraOccurrenceInfo>, ICloneable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BrametraOccurrenceInfoCollection"/> class.
        /// </summary>
        public BrametraOccurrenceInfoCollection()
        {
        }


        /// <summary>
        /// Adds the specified occurrence to the collection.
        /// </summary>
        /// <param name="occurrenceInfo">The occurrence to add.</param>
        public void Add(BrametraOccurrenceInfo occurrenceInfo)
        {
            // The same rules as the deleted-occurrence collection: the base collection decides
            // what happens to null or duplicate entries.
            base.InternalAdd(occurrenceInfo);
        }


        /// <summary>
        /// Adds occurrences to the collection.
        /// </summary>
        /// <param name="occurrenceInfos">The occurrences to add.</param>
        public void AddRange(IEnumerable<BrametraOccurrenceInfo> occurrenceInfos)
        {
            foreach (BrametraOccurrenceInfo occurrenceInfo in occurrenceInfos)
            {
                Add(occurrenceInfo);
            }
        }


        /// <summary>
        /// Clears this collection.
        /// </summary>
        public void Clear()
        {
            InternalClear();
        }


        /// <summary>
        /// Removes the occurrence at the specified index.
        /// </summary>
        /// <param name="index">The index of the occurrence to remove the collection.</param>
        public void RemoveAt(int index)
        {
            // Checked here so a bad index gives ArgumentOutOfRangeException naming "index".
            if ((index < 0) || (index >= base.Count))
            {
                throw new ArgumentOutOfRangeException("index", "TODO: localize: IndexIsOutOfRange");
            }
            InternalRemoveAt(index);
        }


        /// <summary>
        /// Removes the occurrence from the collection.
        /// </summary>
        /// <param name="occurrenceInfo">The occurrence to remove the collection.</param>
        /// <returns>True if the occurrence was successfully removed from the collection, false otherwise.</returns>
        public bool Remove(BrametraOccurrenceInfo occurrenceInfo)
        {
            return base.InternalRemove(occurrenceInfo);
        }

        #region Xml load/save
        /// <summary>
        /// Loads from a an XML node.
        /// </summary>
        /// <param name="node">The node.</param>
        internal override void LoadFromXmlNode(XmlNode node)
        {
            BrametraOccurrenceInfo complexProperty = null;

            // Each child node becomes a new BrametraOccurrenceInfo, added in document order.
            foreach (XmlNode childNode in node.ChildNodes)
            {
                complexProperty = new BrametraOccurrenceInfo();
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

            // The element name is not escaped; each entry writes itself under "occurrenceInfo".
            xml.Append("<" + xmlElementName + ">");

            foreach (BrametraOccurrenceInfo email in Items)
            {
                xml.Append(email.SaveToXml("occurrenceInfo"));
            }

            xml.Append("</" + xmlElementName + ">");

            return xml.ToString();
        }
        #endregion

        #region Object presentation and equality support

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            foreach (BrametraOccurrenceInfo email in Items)
            {
                sb.Append(email.ToString());
                sb.Append("; ");
            }

            if (sb.Length > 0)
            {
                // Strips the trailing "; ". An empty collection stays an empty string.
                sb.Remove(sb.Length - 2, 2);
            }

            return sb.ToString();
        }


        /// <summary>
        /// A deep copy that relies on BrametraOccurrenceInfo.Clone returning that same type, because of
        /// the cast.
        /// </summary>
        public object Clone()
        {
            BrametraOccurrenceInfoCollection collectionClone = new BrametraOccurrenceInfoCollection();
            
            foreach (BrametraOccurrenceInfo email in Items)
            {
                collectionClone.InternalAdd((BrametraOccurrenceInfo)email.Clone());
            }
            
            return collectionClone;
        }


        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            return this.Equals(obj as BrametraOccurrenceInfoCollection);
        }


        /// <summary>
        /// Compares entries pairwise by position, so the order of the entries matters.
        /// </summary>
        public bool Equals(BrametraOccurrenceInfoCollection p)
        {
            // If parameter is null return false:
            if (p == null)
            {
                return false;
            }

            // Optimization for a common success case.
            if (Count != p.Count)
            {
                return false;
            }

            // Return true if the fields match:
            for (int i = 0; i < Count; ++i)
            {
                if (!this[i].Equals(p[i]))
                {
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Based on the inner list's identity, so it does not match Equals for two separate
            // collections with the same contents.
            return Items.GetHashCode();
        }
        #endregion
    }

}
