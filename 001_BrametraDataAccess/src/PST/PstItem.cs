using System;

namespace Brametra.DataAccess.PST
{
	using Brametra.DataAccess.Common;

	/// <summary>
	/// Base for all PST items: keeps the concrete data service and id, and seeds attachments and
	/// body on construction.
	/// </summary>
	internal class PstItem : BrametraItem
	{
		// ReSharper disable once InconsistentNaming inherit
		private PstItemId itemId_;

		// ReSharper disable once InconsistentNaming inherit
		private PstDataService pstDataService_;

		/// <summary>
		/// Id dieses Items
		/// </summary>
		public override BrametraItemId Id
		{
			get { return itemId_; }
		}

		/// <summary>
		/// Create a Pst Item
		/// </summary>
		/// <param name="dataService"></param>
		/// <param name="itemId"></param>
		public PstItem(PstDataService dataService, PstItemId itemId)
			: base(dataService)
		{
			pstDataService_ = dataService;
			itemId_ = itemId;
			// Each item starts with its own PstAttachmentCollection bound to this item; property
			// copies skip it and attachments go through CopyAllAttachmentsTo.
			PropertyBag[BrametraItemSchema.Attachments] = new PstAttachmentCollection(this);
			Body = new BrametraMessageBody();
		}

		/// <summary>
		/// set PstItemId, indeed
		/// </summary>
		internal void SetId(PstItemId id)
		{
			itemId_ = id;
		}

		/// <summary>
		/// Copy all properties to item
		/// </summary>
		/// <param name="item">destination</param>
		public override void CopyAllPropertiesTo(BrametraItem item)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Copy all properties to destination
		/// </summary>
		/// <param name="brametraPropertyBag">destination</param>
		public override void CopyAllPropertiesTo(BrametraPropertyBag brametraPropertyBag)
		{
			// Attachments are skipped here and copied separately, so a property copy never shares
			// the attachment collection.
			foreach (var pair in PropertyBag.Properties)
			{
				if (ToSkipProperty(pair.Key))
				{
					continue;
				}

				// Value types are copied by assignment; reference values must be ICloneable, or
				// the copy stops with an exception naming the type.
				if (pair.Value == null || pair.Value is ValueType)
					brametraPropertyBag[pair.Key] = pair.Value; // use the copy constructor
				else if (pair.Value is ICloneable)
					brametraPropertyBag[pair.Key] = ((ICloneable) pair.Value).Clone();
				else
					throw new NotImplementedException(pair.Value.GetType() + " is not ICloneable");
			}
		}

		/// <summary>
		/// properties that are handled different
		/// </summary>
		/// <param name="propertyDefinition"></param>
		/// <returns></returns>
		private bool ToSkipProperty(BrametraPropertyDefinition propertyDefinition)
		{
			if (propertyDefinition == BrametraItemSchema.Attachments)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Copy all properties from item to this
		/// </summary>
		/// <param name="item">source</param>
		public override void CopyAllPropertiesFrom(BrametraItem item)
		{
			// Pulls by having the source push into this bag, so values land as clones or value
			// copies of the source.
			item.CopyAllPropertiesTo(PropertyBag);
		}

		/// <summary>
		/// Copy all properties from this to egrpropertybag
		/// </summary>
		/// <param name="brametraPropertyBag">source</param>
		public override void CopyAllPropertiesFrom(BrametraPropertyBag brametraPropertyBag)
		{
			throw new NotImplementedException();
		}

		/// <summary>find the file attachment information
		/// </summary>
		/// <param name="item"></param>
		public override void CopyAllAttachmentsTo(BrametraItem item)
		{
			// File attachments become BrametraFileAttachment, everything else
			// BrametraItemAttachment, each added to the destination item.
			foreach (BrametraAttachment a in Attachments)
			{
				if (a is PstFileAttachment)
				{
					var pstFileAttachment = (PstFileAttachment) a;
					// a file attachment
					var attachment = new BrametraFileAttachment(item);
					pstFileAttachment.CopyAllPropertiesTo(attachment);
					item.Attachments.AddAttachment(attachment);
				}
				else
				{
					// an item attachment
					var attachment = new BrametraItemAttachment(item);
					a.CopyAllPropertiesTo(attachment);
					item.Attachments.AddAttachment(attachment);
				}
			}
		}

		public override void CopyAllAttachmentsFrom(BrametraItem item)
		{
			// Delegates to the source, so the source's attachment types decide how they are
			// copied.
			item.CopyAllAttachmentsTo(this);
		}

		public override BrametraPropertyBag GetAllProperties()
		{
			// Returns the live bag, not a copy; changes made by the caller affect this item.
			return PropertyBag;
		}

		public override void Delete(BrametraDeleteMode deleteMode)
		{
			DataService.DeleteItem(this, deleteMode);
		}

		public override void Save(BrametraFolderId destFolderId)
		{
			pstDataService_.SaveItem(this, destFolderId);
		}

		public override BrametraItem Copy(BrametraFolderId destFolderId)
		{
			return base.Copy(destFolderId);
		}

		public override BrametraItem Move(BrametraFolderId destinationFolderId)
		{
			// use the data service move method
			return DataService.MoveItem(this, destinationFolderId);
		}

		public override void LoadAttachments()
		{
			DataService.LoadAttachments(Attachments);
		}
	}

}
