using System;
using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.CSV
{
    /// <summary>
    /// csv mock item of BrametraItem.
    /// </summary>
    internal class CsvItem : BrametraItem
    {
        #region Data member
        CsvDataService _csvDataService;
        CsvItemId _itemId;
        #endregion

        #region 公開プロパティ
        public override BrametraItemId Id
        {
            get { return _itemId; }
        }
        #endregion

        #region コンストラクタ
        /// <summary>
        /// Each item starts with an empty attachment collection, item class IPM.Note and an empty
        /// body, so the converter can read them without null checks.
        /// </summary>
        public CsvItem(CsvDataService dataService, CsvItemId itemId)
            : base(dataService)
        {
            this._csvDataService = dataService;
            this._itemId = itemId;

            this.PropertyBag[BrametraItemSchema.Attachments] = new BrametraAttachmentCollection();
            this.PropertyBag[BrametraItemSchema.ItemClass] = "IPM.Note";

            Body = new BrametraMessageBody();
        }

        /// <summary>
        /// The id stays null until set some other way, so Id returns null for such items.
        /// </summary>
        public CsvItem(CsvDataService dataService)
            : this(dataService, null)
        {
        }
        #endregion

        public override void CopyAllPropertiesTo(BrametraItem item)
        {
            throw new NotImplementedException();
        }

        // 指定されたオブジェクトに、プロパティをすべてコピーする
        public override void CopyAllPropertiesTo(BrametraPropertyBag brametraPropertyBag)
        {
            throw new NotImplementedException();
        }

        // 指定されたオブジェクトから、プロパティをすべて引き受ける
        public override void CopyAllPropertiesFrom(BrametraItem item)
        {
            // The source item fills this item's bag. This item's own CopyAllPropertiesTo overloads
            // always throw.
            item.CopyAllPropertiesTo(this.PropertyBag);
        }

        // 指定されたオブジェクトから、プロパティをすべて引き受ける
        public override void CopyAllPropertiesFrom(BrametraPropertyBag brametraPropertyBag)
        {
            throw new NotImplementedException();
        }

        // 指定されたオブジェクトに、添付ファイルをすべてコピーする
        public override void CopyAllAttachmentsTo(BrametraItem item)
        {
            throw new NotImplementedException();
        }

        // 指定されたオブジェクトから、添付ファイルをすべて引き受ける
        public override void CopyAllAttachmentsFrom(BrametraItem item)
        {
            // Copying runs from the source into this item.
            item.CopyAllAttachmentsTo(this);
        }

        /// <summary>
        /// プロパティ、添付ファイルのプロパティを取得
        /// </summary>
        public override BrametraPropertyBag GetAllProperties()
        {
            // Returns the live bag rather than a copy, so changes made by callers show up on the
            // item.
            return this.PropertyBag;
        }

        public override void Delete(BrametraDeleteMode deleteMode)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// アイテムをコミットする。
        /// </summary>
        public override void Save(BrametraFolderId destFolderId)
        {
            // The item is handed to the data service. Nothing is stored in the item itself.
            this._csvDataService.SaveItem(this, destFolderId);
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
