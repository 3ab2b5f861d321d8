using Brametra.DataAccess.Common;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Brametra.DataAccess.CSV
{
    /// <summary>
    /// Turns an item's property bag into one indented XML document for a CSV cell. Sorting the
    /// fragments keeps the output stable between runs.
    /// </summary>
    internal class BrametraItemToCsvConverter : IBrametraItemToStringConverter
    {
        BrametraLogger _logger;

        bool _replacePropertyValues;

        /// <summary>
        /// When replacePropertyValues is true, SearchKey values are masked in the output.
        /// </summary>
        public BrametraItemToCsvConverter(BrametraLogger Logger, bool replacePropertyValues)
        {
            _logger = Logger;

            _replacePropertyValues = replacePropertyValues;
        }

        /// <summary>
        /// アイテムを文字列に変換します。
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public string Convert(BrametraItem item)
        {
            // QuickContactの場合、添付ファイルの内容も XML に保存する
            foreach (var attachment in item.Attachments)
            {
                var fileAttachment = attachment as BrametraFileAttachment;
                if (fileAttachment != null)
                {
                    fileAttachment.SaveContentToXml = true;
                }
            }

            // 固有プロパティ
            List<string> xmlList = SaveToXmlList(item.PropertyBag);

            // プロパティの並び順を安定させるために ソートしておく
            xmlList.Sort();

            // If parsing fails, the unformatted concatenated XML is returned instead.
            return FormatXml("<Item>" + string.Join("", xmlList) + "</Item>");
        }

        internal List<string> SaveToXmlList(BrametraPropertyBag propertyBag)
        {
            List<string> xmlList = new List<string>();
            object propValue = null;
            // A property that fails to serialize is logged and skipped, so the rest of the item is
            // still written.
            foreach (var prop in propertyBag.Properties)
            {
                try
                {
                    propValue = DeterminePropertyValue(prop);

                    xmlList.Add(prop.Key.SaveToXml(propValue));
                }
                catch (Exception ex)
                {
                    LogError(ex);
                }
            }
            return xmlList;
        }

        private object DeterminePropertyValue(KeyValuePair<BrametraPropertyDefinition, object> prop)
        {
            // Only the value written out is replaced. The item's bag is left unchanged.
            if (!_replacePropertyValues)
                return prop.Value;

            // マスキング
            byte[] replacementBytes = new byte[] { 0x5D, 0x75, 0xD7, 0x5D, 0x75, 0xD7 };

            // プロパティ値の置き換え
            // PublicFolder夏(Contoso2010) Bug 1136290: Password stored in QuickContacts
            #region PublicFolder夏(Contoso2010) Bug 1136290: Password stored in QuickContacts
            if (prop.Key.Name == "SearchKey")
            {
                return new BrametraBinaryProperty(replacementBytes);
            }
            #endregion PublicFolder夏(Contoso2010) Bug 1136290: Password stored in QuickContacts

            return prop.Value;
        }

        private string FormatXml(string xml)
        {
            try
            {
                return XDocument.Parse(xml).ToString();
            }
            catch (Exception ex)
            {
                LogError(ex);

                return xml;
            }
        }

        /// <summary>
        /// A null logger is allowed, and errors are then dropped silently.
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
