using System;
using System.Text;
using System.Xml;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Represents an e-mail address: a display name, the address and its routing type ("SMTP",
    /// "EX" ...).
    /// </summary>
    public class BrametraEmailAddress : BrametraComplexProperty, ICloneable
    {
        #region Properties

        /// <summary>
        /// Gets or sets the name associated with the e-mail address.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the actual address associated with the e-mail address.
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// Gets or sets the routing type associated with the e-mail address.
        /// </summary>
        public string RoutingType { get; set; }

        #endregion Properties

        /// <summary>
        /// Initializes a new instance of the <see cref="BrametraEmailAddress"/> class.
        /// </summary>
        public BrametraEmailAddress()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BrametraEmailAddress"/> class.
        /// </summary>
        /// <param name="name">The name used to initialize the EmailAddress.</param>
        /// <param name="address">The address used to initialize the EmailAddress.</param>
        /// <param name="routingType">The routing type used to initialize the EmailAddress.</param>
        public BrametraEmailAddress(string name, string address, string routingType) : this()
        {
            Name = name;
            Address = address;
            RoutingType = routingType;
        }

        /// <summary>
        /// An address with neither a name nor an address is empty.
        /// </summary>
        public bool IsEmpty()
        {
            return String.IsNullOrEmpty(Name) && String.IsNullOrEmpty(Address);
        }

        /// <summary>
        /// Returns the address as "Name &lt;Address&gt;", or only the address when there is no
        /// name.
        /// </summary>
        public override string ToString()
        {
            if (String.IsNullOrEmpty(Name))
            {
                return Address ?? String.Empty;
            }
            return String.Format("{0} <{1}>", Name, Address);
        }

        #region Xml veriosns sharing methods

        /// <summary>
        /// Loads from an xml node with one child element per field; unknown elements are ignored.
        /// </summary>
        /// <param name="node">The node.</param>
        internal override void LoadFromXmlNode(XmlNode node)
        {
            foreach (XmlNode childNode in node.ChildNodes)
            {
                switch (childNode.Name)
                {
                    case "Name": Name = childNode.InnerText; break;
                    case "Address": Address = childNode.InnerText; break;
                    case "RoutingType": RoutingType = childNode.InnerText; break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// Produce an XML string from the ComplexProperty object. Null fields are not written.
        /// </summary>
        /// <param name="xmlElementName">The name of the XML element that represents the ComplexProperty object.</param>
        /// <returns>An XML string.</returns>
        internal override string SaveToXml(string xmlElementName)
        {
            StringBuilder xml = new StringBuilder();

            xml.Append("<" + xmlElementName + ">");
            if (Name != null)
                xml.Append(BrametraWrappedStringPropertyDefinition.SaveToXml("Name", Name));
            if (Address != null)
                xml.Append(BrametraWrappedStringPropertyDefinition.SaveToXml("Address", Address));
            if (RoutingType != null)
                xml.Append(BrametraWrappedStringPropertyDefinition.SaveToXml("RoutingType", RoutingType));
            xml.Append("</" + xmlElementName + ">");

            return xml.ToString();
        }
        #endregion

        #region Object presentation and equality support

        public object Clone()
        {
            return new BrametraEmailAddress(Name, Address, RoutingType);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            return this.Equals(obj as BrametraEmailAddress);
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public bool Equals(BrametraEmailAddress p)
        {
            if (p == null)
                return false;

            return p.Name == Name && p.Address == Address && p.RoutingType == RoutingType;
        }
        #endregion
    }
}
