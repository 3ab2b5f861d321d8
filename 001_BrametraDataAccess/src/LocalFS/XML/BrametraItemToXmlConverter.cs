using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Brametra.DataAccess.Common;
using Brametra.DataAccess.LocalFS;

namespace Brametra.DataAccess.LocalFS.XML
{
    /// <summary>
    /// Writes an item's property bag as one XML document with a root Item element.
    /// </summary>
    internal class BrametraItemToXmlConverter : IBrametraItemToStringConverter
    {
        private bool _replacePropertyValues;
        private BrametraLogger _logger;

        public BrametraItemToXmlConverter(BrametraLogger Logger, bool replacePropertyValues)
        {
            _logger = Logger;
            _replacePropertyValues = replacePropertyValues;
        }    

        /// <summary>
        /// Метод, выполняющий формирование XML представления
        ///  BrametraItemFromExchange
        /// </summary>
        /// <returns></returns>
        public string Convert(BrametraItem item)
        {
            // File attachment content must be flagged before serialising so it is embedded in the XML;
            // item attachments (an attached mail) write their item's properties.
            foreach(BrametraFileAttachment att in item.Attachments.OfType<BrametraFileAttachment>())
            {
                att.SaveContentToXml = true;
            }

            List<string> xmlItemList = SaveToXmlList(item.PropertyBag);

            // Sorting the property fragments makes output order stable regardless of the property
            // bag order.
            xmlItemList.Sort();

            // Формируем xml
            string xmlString = "<Item>";
            foreach (string s in xmlItemList)
            {
                xmlString = xmlString + s;
            }
            xmlString = xmlString + "</Item>";

            return FormatXml(xmlString);
        }


        /// <summary>
        /// формируем список строк, представляющих свойства объекта в формате XML
        /// </summary>
        /// <returns></returns>
        internal List<string> SaveToXmlList(BrametraPropertyBag propertyBag)
        {
            List<string> xmlItemList = new List<string>();
            object propertyValue = null;
            foreach (KeyValuePair<BrametraPropertyDefinition, object> pair in propertyBag.Properties)
            {
                try
                {
                    propertyValue = DeterminePropertyValue(pair);
                    xmlItemList.Add(pair.Key.SaveToXml(propertyValue));
                }
                catch (Exception ex)
                {
                    LogError(ex);
                }
            }
            return xmlItemList;
        }

        /// <summary>
        /// With replacement on, SearchKey is swapped for a fixed value so outputs compare equal;
        /// other properties pass through unchanged.
        /// </summary>
        private object DeterminePropertyValue(KeyValuePair<BrametraPropertyDefinition, object> prop)
        {
            if (!_replacePropertyValues)
            {
                return prop.Value;
            }

            byte[] searchKeyValue = new byte[] 
            {   0x5D, 0x75, 0xD7, 0x5D, 0x75, 0xD7
            };

            if (prop.Key.Name == "SearchKey" )
            {
                return new BrametraBinaryProperty(searchKeyValue);
            }
            
            return prop.Value;    
        }


        /// <summary>
        /// Pretty-prints the XML; if it does not parse, the unformatted string is returned as is
        /// after logging.
        /// </summary>
        private string FormatXml(string xml)
        {
            try
            {
                XDocument doc = XDocument.Parse(xml);
                return doc.ToString();
            }
            // illegal xml is processed somehow in other place
            catch (Exception ex)
            {
                LogError(ex);
                return xml;
            }
        }
        
        /// <summary>
        /// The logger may be null, in which case errors are dropped.
        /// </summary>
        private void LogError(Exception ex)
        {
            if (_logger != null)
            {
                _logger.LogError(ex);
            }
        }
    }
}
