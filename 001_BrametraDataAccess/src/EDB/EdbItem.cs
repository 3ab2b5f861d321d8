namespace Brametra.DataAccess.EDB
{
    using System;
    using System.Collections.Generic;
    using Common;

    /// <summary>
    /// Item whose attachments entry is created in the constructor and excluded from property
    /// copying.
    /// </summary>
    internal class EdbItem : BrametraItem
    {
        private EdbItemId itemId_;
        private EdbDataService edbDataService_;

        public override BrametraItemId Id
        {
            get { return itemId_; }
        }

        public EdbItem(EdbDataService dataService, EdbItemId itemId) : base(dataService)
        {
            edbDataService_ = dataService;
            itemId_ = itemId;
            PropertyBag[BrametraItemSchema.Attachments] = new EdbAttachmentCollection(this);
            Body = new BrametraMessageBody();
        }

        internal void SetId(EdbItemId id)
        {
            itemId_ = id;
        }

        public override void CopyAllPropertiesTo(BrametraItem item)
        {
            throw new NotImplementedException();
        }

        public override void CopyAllPropertiesTo(BrametraPropertyBag brametraPropertyBag)
        {
            // Value types are copied as they are and reference values are cloned so the target bag
            // shares no mutable objects; any other reference type throws.
            foreach (KeyValuePair<BrametraPropertyDefinition, object> kvp in PropertyBag.Properties)
            {
                if (!ToSkipProperty(kvp.Key))
                {
                    if (kvp.Value == null || kvp.Value is ValueType)
                    {
                        brametraPropertyBag[kvp.Key] = kvp.Value;
                    }
                    else if (kvp.Value is ICloneable)
                    {
                        brametraPropertyBag[kvp.Key] = ((ICloneable)kvp.Value).Clone();
                    }
                    else
                    {
                        throw new NotImplementedException(kvp.Value.GetType().ToString() + " is not ICloneable");
                    }
                }
            }
        }

        private bool ToSkipProperty(BrametraPropertyDefinition propertyDefinition)
        {
            // Attachments are skipped because they are copied separately through
            // CopyAllAttachmentsTo.
            if (propertyDefinition == BrametraItemSchema.Attachments)
            {
                return true;
            }
    
            return false;
        }

        /// <summary>
        /// Copies by having the source write into this item's bag, so the source's copy rules
        /// decide what is transferred.
        /// </summary>
        public override void CopyAllPropertiesFrom(BrametraItem item)
        {
            item.CopyAllPropertiesTo(PropertyBag);
        }

        public override void CopyAllPropertiesFrom(BrametraPropertyBag brametraPropertyBag)
        {
            throw new NotImplementedException();
        }

        public override void CopyAllAttachmentsTo(BrametraItem item)
        {
            foreach (BrametraAttachment attachment in Attachments)
            {
                // Only file attachments can be copied; the first attachment of another kind
                // throws, after earlier ones have already been added to the target.
                if (attachment is EdbFileAttachment)
                {
                    BrametraFileAttachment fileAttachment = new BrametraFileAttachment(item);
                    ((EdbFileAttachment)attachment).CopyAllPropertiesTo(fileAttachment);
                    item.Attachments.AddAttachment(fileAttachment);
                }
                else
                {
                    throw new NotImplementedException();
                }
            }

        }

        public override void CopyAllAttachmentsFrom(BrametraItem item)
        {
            item.CopyAllAttachmentsTo(this);
        }

        public override BrametraPropertyBag GetAllProperties()
        {
            return PropertyBag;
        }

        public override void Delete(BrametraDeleteMode deleteMode)
        {
            DataService.DeleteItem(this, deleteMode);
        }

        public override void Save(BrametraFolderId destFolderId)
        {
            edbDataService_.SaveItem(this, destFolderId);
        }

        public override BrametraItem Copy(BrametraFolderId destFolderId)
        {
            return base.Copy(destFolderId);
        }

        public override BrametraItem Move(BrametraFolderId destinationFolderId)
        {
            return DataService.MoveItem(this, destinationFolderId);
        }
   
        public override void LoadAttachments()
        {
            DataService.LoadAttachments(Attachments);
        }
    }
}
