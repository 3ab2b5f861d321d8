using Chilkat;
using Brametra.DataAccess.Common;
using System;
using System.Collections.Generic;

namespace Brametra.DataAccess.IMAP
{
	/// <summary>
	/// Wraps a Chilkat email and gives it the generic item shape: empty attachments, item class
	/// "IPM.Note" and an empty body.
	/// </summary>
	internal class ImapItem : BrametraItem
	{
		private ImapDataService imapDataService_;
		private ImapItemId itemId_;

		internal Email Email { get; private set; }

		public override BrametraItemId Id
		{
			get { return itemId_; }
		}

		public ImapFolderId ParentFolderId { get; set; }

		#region Constructors

		public ImapItem(ImapDataService dataService, ImapItemId itemId, Email email)
			:base((BrametraDataService)dataService)
		{
			imapDataService_ = dataService;
			itemId_ = itemId;
			Email = email;
         if (itemId_ != null)
         {
            // The unique id joins both values as fixed 8-digit hex, e.g. UidValidity 1 and Uid 255
            // give "00000001000000FF"; the fixed width keeps the concatenation unambiguous.
            PropertyBag[BrametraItemSchema.UniqueId] = new BrametraUniqueId(itemId_.UidValidity.ToString("X8") + itemId_.Uid.ToString("X8"));
         }

			PropertyBag[BrametraItemSchema.Attachments] = new BrametraAttachmentCollection();
			PropertyBag[BrametraItemSchema.ItemClass] = @"IPM.Note";
			Body = new BrametraMessageBody();
		}

		public ImapItem(ImapDataService dataService, ImapItemId itemId)
			: this(dataService, itemId, null)
		{
		}

		public ImapItem(ImapDataService dataService, Email email)
			: this(dataService, null, email)
		{
		}

		#endregion

		/// <summary>
		/// Only the id field changes; the UniqueId set in the constructor keeps its old value.
		/// </summary>
		internal void SetId(ImapItemId id)
		{
			itemId_ = id;
		}

		#region implemented abstract members of BrametraPropertyBag

		public override void CopyAllPropertiesTo(BrametraItem item)
		{
			throw new NotImplementedException();
		}

		public override void CopyAllPropertiesTo(BrametraPropertyBag brametraPropertyBag)
		{
			// Attachments are skipped here and copied separately; other values must be value types
			// or ICloneable, so the target never shares mutable objects with this item.
			foreach (KeyValuePair<BrametraPropertyDefinition, object> kvp in PropertyBag.Properties)
			{
				if (ToSkipProperty(kvp.Key))
				{
					continue;
				}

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
					throw new NotImplementedException(kvp.Value.GetType() + " is not ICloneable");
				}
			}
		}

		public override void CopyAllPropertiesFrom(BrametraItem item)
		{
			item.CopyAllPropertiesTo(PropertyBag);
		}

		public override void CopyAllPropertiesFrom(BrametraPropertyBag brametraPropertyBag)
		{
			throw new NotImplementedException();
		}

		#endregion

		#region implemented abstract members of BrametraItem

		public override void CopyAllAttachmentsTo(BrametraItem item)
		{
			// Only file attachments can be copied; any other kind throws and stops partway,
			// leaving earlier copies on the target.
			foreach (BrametraAttachment attachment in Attachments)
			{
				BrametraFileAttachment fileAttachement = attachment as BrametraFileAttachment;
				if (fileAttachement != null)
				{
          			BrametraFileAttachment clonedAttachement = new BrametraFileAttachment(item);
					fileAttachement.CopyAllPropertiesTo(clonedAttachement);
					item.Attachments.AddAttachment(clonedAttachement);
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

		#endregion

		private bool ToSkipProperty(BrametraPropertyDefinition propertyDefinition)
		{
			if (propertyDefinition == BrametraItemSchema.Attachments)
			{
				return true;
			}

			return false;
		}

		public override BrametraPropertyBag GetAllProperties()
		{
			return PropertyBag;
		}

		#region implemented abstract members of BrametraItem

		public override void Delete(BrametraDeleteMode deleteMode)
		{
			DataService.DeleteItem(this, deleteMode);
		}

		public override void Save(BrametraFolderId destFolderId)
		{
			imapDataService_.SaveItem(this, destFolderId);
		}

		public override BrametraItem Move(BrametraFolderId destinationFolderId)
		{
			return DataService.MoveItem(this, destinationFolderId);
		}

		public override void LoadAttachments()
		{
			DataService.LoadAttachments(Attachments);
		}
		#endregion
	}
}
