using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.LocalFS.XML
{
    /// <summary>
    /// Local store that writes every item as an XML file.
    /// </summary>
    internal class XmlDataService : LocalFSDataService
    {
        XmlConfig _xmlConfig
        {
            get { return Config as XmlConfig; }
        }

        internal XmlDataService(XmlConfig config)
                : base(config)
        {
            // The config must be an XmlConfig, or the property getter returns null and this
            // throws.
            _itemConverter = new BrametraItemToXmlConverter(Logger, _xmlConfig.ReplacePropertyValues);
        }

        protected override string DetermineFileExtension(string itemClass)
        {
            return ".xml";
        }
    }
}
