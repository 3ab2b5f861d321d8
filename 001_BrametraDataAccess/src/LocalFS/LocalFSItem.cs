using System;

using Brametra.DataAccess.Common;



namespace Brametra.DataAccess.LocalFS
{
    /// <summary>
    /// Item that writes itself through the owning service; property and attachment copies work only
    /// in the "from" direction, pulling from the source item.
    /// </summary>
    class LocalFSItem : BrametraItem
    {
        LocalFSDataService _localFSDataService;
        LocalFSItemId _itemId;

        public override BrametraItemId Id => _itemId;

        public LocalFSItem(LocalFSDataService dataService, LocalFSItemId itemId)
            : base(dataService)
        {
            _localFSDataService = dataService;
            _itemId = itemId;

            // Defaults set up front so converters see an empty attachment collection, the class
            // "IPM.Note" and a body, even if nothing is copied in.
            PropertyBag[BrametraItemSchema.Attachments] = new BrametraAttachmentCollection();
            PropertyBag[BrametraItemSchema.ItemClass] = "IPM.Note";

            Body = new BrametraMessageBody();
        }

        public LocalFSItem(LocalFSDataService dataService)
            : this(dataService, null)
        {
        }

        public override void CopyAllPropertiesTo(BrametraItem item)
        {
            throw new NotImplementedException();
        }

        public override void CopyAllPropertiesTo(BrametraPropertyBag brametraPropertyBag)
        {
            throw new NotImplementedException();
        }

        public override void CopyAllPropertiesFrom(BrametraItem item)
        {
            // The source item fills this item's property bag, so values already there may be
            // overwritten.
            item.CopyAllPropertiesTo(PropertyBag);
        }

        public override void CopyAllPropertiesFrom(BrametraPropertyBag brametraPropertyBag)
        {
            throw new NotImplementedException();
        }

        public override void CopyAllAttachmentsTo(BrametraItem item)
        {
            throw new NotImplementedException();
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
            throw new NotImplementedException();
        }

        public override void Save(BrametraFolderId destFolderId)
        {
            _localFSDataService.SaveItem(this, destFolderId);
        }

        public override BrametraItem Move(BrametraFolderId destinationFolderId)
        {
            throw new NotImplementedException();
        }

        public override void LoadAttachments()
        {
            throw new NotImplementedException();
        }
    }
}
