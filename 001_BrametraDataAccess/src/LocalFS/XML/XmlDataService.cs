using System.IO;
using System.Xml;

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

        /// <summary>
        /// Every file of the folder is read back whole, so binding an item returns it as it is.
        /// </summary>
        public override BrametraFindItemsResults<BrametraItem> FindItems(BrametraFolderId parentFolderId, BrametraItemView view)
        {
            BrametraFindItemsResults<BrametraItem> itemsResults = new BrametraFindItemsResults<BrametraItem>();
            foreach (string path in Directory.GetFiles(GetFullPathFor(parentFolderId), "*.xml"))
            {
                itemsResults.Items.Add(ReadItem(path));
            }
            itemsResults.TotalCount = itemsResults.Items.Count;
            return itemsResults;
        }

        internal override BrametraItem BindToItem(BrametraItem item, BrametraPropertySet propertySet)
        {
            return item;
        }

        /// <summary>
        /// Each element of the Item root that BrametraItemToXmlConverter wrote is a property, looked up
        /// by name in the schema of the item's class. Attachments are not read back.
        /// </summary>
        private BrametraItem ReadItem(string path)
        {
            XmlDocument document = new XmlDocument();
            // The converter writes characters that XML cannot hold as they are; they are replaced
            // before parsing, as the PST connector does.
            document.LoadXml(StringUtils.ReplaceInvalidXmlCharacters(File.ReadAllText(path)));
            LocalFSItem item = new LocalFSItem(this, new LocalFSItemId(path));
            BrametraItemSchema schema = SchemaFor(document.DocumentElement["ItemClass"]?.InnerText);
            foreach (XmlNode node in document.DocumentElement.ChildNodes)
            {
                BrametraPropertyDefinition definition;
                if (node.Name != "Attachments" && schema.TryGetPropertyDefinition(node.Name, out definition))
                {
                    item.SetProperty(definition, definition.CreateFromXmlNode(node));
                }
            }
            return item;
        }

        private static BrametraItemSchema SchemaFor(string itemClass)
        {
            switch (itemClass)
            {
                case "IPM.Activity": return BrametraActivitySchema.Instance;
                case "IPM.Contact": return BrametraContactSchema.Instance;
                case "IPM.DistList": return BrametraContactGroupSchema.Instance;
                case "IPM.Appointment": return BrametraAppointmentSchema.Instance;
                case "IPM.Schedule.Meeting.Request": return BrametraMeetingRequestSchema.Instance;
                case "IPM.Schedule.Meeting.Canceled": return BrametraMeetingCancellationSchema.Instance;
                case "IPM.Schedule.Meeting.Resp.Pos":
                case "IPM.Schedule.Meeting.Resp.Tent":
                case "IPM.Schedule.Meeting.Resp.Neg": return BrametraMeetingResponseSchema.Instance;
                case "IPM.StickyNote": return BrametraStickyNoteSchema.Instance;
                case "IPM.Task": return BrametraTaskSchema.Instance;
                default: return BrametraEmailMessageSchema.Instance;
            }
        }
    }
}
