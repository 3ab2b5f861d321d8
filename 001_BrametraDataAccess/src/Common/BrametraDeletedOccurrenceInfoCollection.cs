using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Represents a collection of DeletedOccurrenceInfo. 
    /// </summary>
    /// <remarks>
    /// Appointment occurrences and tasks can be removed from their master
    /// item's recurrence. The DeletedOccurrenceInfo class contains information
    /// about a removed occurrence, such as its start time.
    /// </remarks>
    public sealed class BrametraDeletedOccurrenceInfoCollection : BrametraComplexPropertyCollection<BrametraDeletedOccurrenceInfo>, ICloneable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BrametraDeletedOccurrenceInfoCollection"/> class.
        /// </summary>
        public BrametraDeletedOccurrenceInfoCollection()
        {
        }


        /// <summary>
        /// Adds the specified occurrence to the collection.
        /// </summary>
        /// <param name="occurrenceInfo">The occurrence to add.</param>
        public void Add(BrametraDeletedOccurrenceInfo occurrenceInfo)
        {
            // Null and duplicate entries are handled by the base collection; nothing is checked
            // here.
            base.InternalAdd(occurrenceInfo);
        }


        /// <summary>
        /// Adds occurrences to the collection.
        /// </summary>
        /// <param name="occurrenceInfos">The occurrences to add.</param>
        public void AddRange(IEnumerable<BrametraDeletedOccurrenceInfo> occurrenceInfos)
        {
            // Items are added one at a time; if the sequence throws partway, the entries added so
            // far stay in the collection.
            foreach (BrametraDeletedOccurrenceInfo occurrenceInfo in occurrenceInfos)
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
            // The range is checked here, so a bad index throws ArgumentOutOfRangeException before
            // the base collection is touched.
            if ((index < 0) || (index >= Count))
            {
                throw new ArgumentOutOfRangeException("index", "TODO: localize: IndexIsOutOfRange");
            }
            base.InternalRemoveAt(index);
        }


        /// <summary>
        /// Removes the occurrence from the collection.
        /// </summary>
        /// <param name="occurrenceInfo">The occurrence to remove the collection.</param>
        /// <returns>True if the occurrence was successfully removed from the collection, false otherwise.</returns>
        public bool Remove(BrametraDeletedOccurrenceInfo occurrenceInfo)
        {
            return base.InternalRemove(occurrenceInfo);
        }

        #region Xml load/save (copy from ComplexPropertyCollection<EmailAddress>)
        /// <summary>
        /// Loads from XML.
        /// </summary>
        /// <param name="node">The node.</param>
        internal override void LoadFromXmlNode(XmlNode node)
        {
            // One new instance per child node; children are added in document order.
            BrametraDeletedOccurrenceInfo complexProperty = null;

            foreach (XmlNode childNode in node.ChildNodes)
            {
                complexProperty = new BrametraDeletedOccurrenceInfo();
                // The element's own LoadFromXmlNode always throws, so loading fails on the first
                // child, and an empty node loads nothing.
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

            // The element name is inserted as it is, without escaping.
            xml.Append("<" + xmlElementName + ">");

            foreach (BrametraDeletedOccurrenceInfo email in Items)
            {
                // The element's SaveToXml always throws, so only an empty collection can be saved;
                // that gives "<name></name>".
                xml.Append(email.SaveToXml("occurrenceInfo"));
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

            foreach (BrametraDeletedOccurrenceInfo email in Items)
            {
                sb.Append(email.ToString());
                sb.Append("; ");
            }

            if (sb.Length > 0)
            {
                // Strips the trailing "; " left after the last entry.
                sb.Remove(sb.Length - 2, 2);
            }

            return sb.ToString();
        }


        /// <summary>
        /// A deep copy: each entry is cloned, so changing the copy does not affect this collection.
        /// </summary>
        public object Clone()
        {
            BrametraDeletedOccurrenceInfoCollection collectionClone = new BrametraDeletedOccurrenceInfoCollection();
            foreach (BrametraDeletedOccurrenceInfo email in Items)
            {
                collectionClone.InternalAdd((BrametraDeletedOccurrenceInfo)email.Clone());
            }
            return collectionClone;
        }


        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            return this.Equals(obj as BrametraDeletedOccurrenceInfoCollection);
        }


        /// <summary>
        /// Equality depends on order: the same entries in a different order are not equal.
        /// </summary>
        public bool Equals(BrametraDeletedOccurrenceInfoCollection p)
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
            // The hash uses the identity of the inner list and not its contents, so two
            // collections that are Equal usually hash differently; they do not work as keys in a
            // dictionary or set.
            return Items.GetHashCode();
        }
        #endregion
    }
}
