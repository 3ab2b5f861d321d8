namespace Brametra.DataAccess.Common
{
	/// <summary>
	/// This is an empty marker type. Concrete item ids derive from it.
	/// </summary>
	public class BrametraItemId : BrametraComplexProperty
	{
        internal override void LoadFromXmlNode(System.Xml.XmlNode node)
        {
            // Only the data service that made an id can rebuild it, so the marker reads nothing.
        }

        internal override string SaveToXml(string xmlElementName)
        {
            return BrametraPropertyDefinition.SaveToXml(xmlElementName, ToString());
        }
    }
}
