using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.LocalFS.XML
{
    /// <summary>
    /// Creates the XML data service from its configuration.
    /// </summary>
    internal static class XmlDataServiceFactory
    {
        // создаем соединение
        internal static BrametraDataService CreateDataService
            (XmlConfig xmlConfig)
        {
            return new XmlDataService(xmlConfig);
        }
    }
}
