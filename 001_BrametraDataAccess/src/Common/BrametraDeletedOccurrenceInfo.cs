using System;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Represents information about a single occurrence of an occurring item (item
    /// from which other items recur) that has been removed.
    /// </summary>
    /// <remarks>
    /// Appointment occurrences and tasks can be removed from their master
    /// item's recurrence. The DeletedOccurrenceInfo class contains information
    /// about a removed occurrence, such as its start time.
    /// </remarks>
    public class BrametraDeletedOccurrenceInfo : BrametraComplexProperty, ICloneable
    {
        #region Properties

        /// <summary>
        /// Gets or sets the original start time of the removed occurrence.
        /// </summary>
        /// <value>The original start of the occurrence.</value>
        public DateTime OriginalStart { get; set; }

        #endregion Properties

        /// <summary>
        /// Initializes a new instance of the <see cref="BrametraDeletedOccurrenceInfo"/> class.
        /// </summary>
        public BrametraDeletedOccurrenceInfo()
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="BrametraDeletedOccurrenceInfo"/> class.
        /// </summary>
        /// <param name="originalStart">Original start time of the deleted occurrrence.</param>
        public BrametraDeletedOccurrenceInfo(DateTime originalStart) : this()
        {
            // Only the start time identifies a deleted occurrence; equality and the hash use
            // nothing else.
            OriginalStart = originalStart;
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="BrametraDeletedOccurrenceInfo"/> class with an 
        /// existing <see cref="BrametraDeletedOccurrenceInfo"/> instance.
        /// </summary>
        /// <param name="occurrenceInfo">
        /// The existing <see cref="BrametraDeletedOccurrenceInfo"/> instance
        /// with which the new instance will be initialized.
        /// </param>
        internal BrametraDeletedOccurrenceInfo(BrametraDeletedOccurrenceInfo occurrenceInfo) : this()
        {
            // Copy constructor used by Clone. DateTime is a value type, so the copy shares no
            // state with the source.
            OriginalStart = occurrenceInfo.OriginalStart;
        }


        /// <summary>
        /// Returns the information about the deleted occurrence as a string.
        /// </summary>
        /// <returns>The formatted string.</returns>
        public override string ToString()
        {
            // Formatted in the current culture, so this text and the hash taken from it differ
            // between cultures, while Equals does not.
            return String.Format("{0}", OriginalStart);
        }
        
        #region Xml veriosns sharing methods
        
        /// <summary>
        /// Loads from an xml node.
        /// </summary>
        /// <param name="node">The node.</param>
        internal override void LoadFromXmlNode(System.Xml.XmlNode node)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Produce an XML string from the ComplexProperty object.
        /// </summary>
        /// <param name="xmlElementName">The name of the XML element that represents the ComplexProperty object.</param>
        /// <returns>An XML string.</returns>
        internal override string SaveToXml(string xmlElementName)
        {
            throw new NotImplementedException();
        }
        #endregion
        
        #region Object presentation and equality support

        /// <summary>
        /// Returns a separate instance whose start time equals this one's.
        /// </summary>
        public object Clone()
        {
            return new BrametraDeletedOccurrenceInfo(this);
        }


        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            // An object of any other type becomes null through "as" and compares as not equal.
            return this.Equals(obj as BrametraDeletedOccurrenceInfo);
        }


        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // The hash comes from the formatted start, so two instances with equal starts give
            // equal hashes within one culture, which matches Equals.
            return ToString().GetHashCode();
        }


        public bool Equals(BrametraDeletedOccurrenceInfo p)
        {
            // If parameter is null return false:
            if (p == null)
                return false;

            // Exact DateTime comparison of ticks; the Kind of the value is ignored.
            return p.OriginalStart == OriginalStart;
        }
        #endregion
    }
}
