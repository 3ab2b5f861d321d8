using System.Xml;
namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// BrametraComplexProperty - Base class for representing the value of a complex property.
    /// </summary>
    public abstract class BrametraComplexProperty
    {
        /// <summary>
        /// Loads the fields from XML node.
        /// </summary>
        /// <param name="node"> The node.</param>
        internal abstract void LoadFromXmlNode(XmlNode node);

        /// <summary>
        /// Saves to XML.
        /// </summary>
        /// <param name="xmlElementName"> Name of the XML element.</param>
        internal abstract string SaveToXml(string xmlElementName);
    }
}
