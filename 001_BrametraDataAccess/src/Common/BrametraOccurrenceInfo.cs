using System;
using System.Text;
using System.Xml;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Represents information about a single occurrence of a recurring item that has been
    /// modified.
    /// </summary>
    public class BrametraOccurrenceInfo : BrametraComplexProperty, ICloneable
    {
        #region Properties

        /// <summary>
        /// Gets the Id of the occurrence.
        /// </summary>
        public BrametraItemId ItemId { get; private set; }

        /// <summary>
        /// Gets the start date and time of the occurrence.
        /// </summary>
        public DateTime Start { get; private set; }

        /// <summary>
        /// Gets the end date and time of the occurrence.
        /// </summary>
        public DateTime End { get; private set; }

        /// <summary>
        /// Gets the original start date and time of the occurrence.
        /// </summary>
        public DateTime OriginalStart { get; private set; }

        #endregion Properties

        /// <summary>
        /// Initializes a new instance of the <see cref="BrametraOccurrenceInfo"/> class.
        /// </summary>
        public BrametraOccurrenceInfo()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BrametraOccurrenceInfo"/> class.
        /// </summary>
        /// <param name="itemId">The Id of the occurrence.</param>
        /// <param name="start">The start of the occurrence.</param>
        /// <param name="end">The end of the occurrence.</param>
        /// <param name="originalStart">The original start of the occurrence.</param>
        public BrametraOccurrenceInfo(BrametraItemId itemId, DateTime start, DateTime end, DateTime originalStart) : this()
        {
            ItemId = itemId;
            Start = start;
            End = end;
            OriginalStart = originalStart;
        }

        /// <summary>
        /// Copy constructor used by Clone. The id is shared: ids are not changed once made.
        /// </summary>
        internal BrametraOccurrenceInfo(BrametraOccurrenceInfo occurrenceInfo)
            : this(occurrenceInfo.ItemId, occurrenceInfo.Start, occurrenceInfo.End, occurrenceInfo.OriginalStart)
        {
        }

        /// <summary>
        /// Returns the start, end and original start of the occurrence as a string.
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0} - {1} ({2})", Start, End, OriginalStart);
        }

        #region Xml veriosns sharing methods

        /// <summary>
        /// Loads the dates from the child elements. The item id is specific to the data service it
        /// came from and is not read back.
        /// </summary>
        /// <param name="node">The node.</param>
        internal override void LoadFromXmlNode(XmlNode node)
        {
            foreach (XmlNode childNode in node.ChildNodes)
            {
                switch (childNode.Name)
                {
                    case "Start": Start = BrametraDateTimePropertyDefinition.ParseString(childNode.InnerText).Value; break;
                    case "End": End = BrametraDateTimePropertyDefinition.ParseString(childNode.InnerText).Value; break;
                    case "OriginalStart": OriginalStart = BrametraDateTimePropertyDefinition.ParseString(childNode.InnerText).Value; break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// Produce an XML string from the ComplexProperty object.
        /// </summary>
        /// <param name="xmlElementName">The name of the XML element that represents the ComplexProperty object.</param>
        /// <returns>An XML string.</returns>
        internal override string SaveToXml(string xmlElementName)
        {
            StringBuilder xml = new StringBuilder();

            xml.Append("<" + xmlElementName + ">");
            if (ItemId != null)
            {
                xml.Append(ItemId.SaveToXml("ItemId"));
            }
            xml.Append(BrametraDateTimePropertyDefinition.SaveToXml("Start", Start));
            xml.Append(BrametraDateTimePropertyDefinition.SaveToXml("End", End));
            xml.Append(BrametraDateTimePropertyDefinition.SaveToXml("OriginalStart", OriginalStart));
            xml.Append("</" + xmlElementName + ">");

            return xml.ToString();
        }
        #endregion

        #region Object presentation and equality support

        public object Clone()
        {
            return new BrametraOccurrenceInfo(this);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            return this.Equals(obj as BrametraOccurrenceInfo);
        }

        /// <summary>
        /// The hash comes from the formatted dates, matching Equals within one culture.
        /// </summary>
        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        /// <summary>
        /// Occurrences are equal when their dates are; the ids differ between data services and
        /// are not compared.
        /// </summary>
        public bool Equals(BrametraOccurrenceInfo p)
        {
            if (p == null)
                return false;

            return p.Start == Start && p.End == End && p.OriginalStart == OriginalStart;
        }
        #endregion
    }
}
