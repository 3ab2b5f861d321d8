using System;
using DateTime = System.DateTime;
using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.PST
{
	using Brametra.DataAccess.Common;

	/// <summary>
	/// Email view over a PST item; every value lives in the inherited PropertyBag, so an unset
	/// property reads as null instead of throwing.
	/// </summary>
	internal class PstEmailMessage : PstItem, IBrametraEmailMessage
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="dataService"></param>
		/// <param name="itemId"></param>
		public PstEmailMessage(PstDataService dataService, PstItemId itemId)
			: base(dataService, itemId)
		{
		}

		/// <summary>
		/// Gets the recipients defined on an To line within an email.
		/// </summary>
		public BrametraEmailAddressCollection ToRecipients
		{
			get
			{
				// The first read creates and stores an empty collection, so callers can add
				// recipients straight into the returned instance and never get null.
				if (!this.PropertyBag.Contains(BrametraEmailMessageSchema.ToRecipients))
					this.PropertyBag[BrametraEmailMessageSchema.ToRecipients] = new BrametraEmailAddressCollection();
				return (BrametraEmailAddressCollection) this.PropertyBag[BrametraEmailMessageSchema.ToRecipients];
			}
		}

		/// <summary>
		/// Gets the recipients defined on an BCC line within an email.
		/// </summary>
		public BrametraEmailAddressCollection BccRecipients
		{
			get
			{
				// Same lazy creation as ToRecipients: the empty collection is stored in the bag,
				// so a later copy of the bag carries it too.
				if (!this.PropertyBag.Contains(BrametraEmailMessageSchema.BccRecipients))
					this.PropertyBag[BrametraEmailMessageSchema.BccRecipients] = new BrametraEmailAddressCollection();
				return (BrametraEmailAddressCollection) this.PropertyBag[BrametraEmailMessageSchema.BccRecipients];
			}
		}

		/// <summary>
		/// Gets the recipients defined on an CC line within an email.
		/// </summary>
		public BrametraEmailAddressCollection CcRecipients
		{
			get
			{
				// Same lazy creation as ToRecipients; merely reading this property adds an entry
				// to the bag.
				if (!this.PropertyBag.Contains(BrametraEmailMessageSchema.CcRecipients))
					this.PropertyBag[BrametraEmailMessageSchema.CcRecipients] = new BrametraEmailAddressCollection();
				return (BrametraEmailAddressCollection) this.PropertyBag[BrametraEmailMessageSchema.CcRecipients];
			}
		}

		/// <summary>
		/// Specifies the conversation index value.
		/// </summary>
		public byte[] ConversationIndex
		{
			get
			{
				// The index is held wrapped in BrametraBinaryProperty; the getter unwraps it and
				// returns null when the property was never set.
				return this.PropertyBag.Contains(BrametraEmailMessageSchema.ConversationIndex)
					? ((BrametraBinaryProperty) this.PropertyBag[BrametraEmailMessageSchema.ConversationIndex]).Binary
					: null;
			}
			set
			{
				// Setting null still stores a wrapper, so Contains turns true and the getter
				// yields the Binary of that wrapper, not a plain absence.
				this.PropertyBag[BrametraEmailMessageSchema.ConversationIndex] =
					new BrametraBinaryProperty(value);
			}
		}

		/// <summary>
		/// Specifies the conversation topic value. 
		/// </summary>
		public string ConversationTopic
		{
			get
			{
				// Absent topic reads as null; an explicitly stored null reads the same, so callers
				// cannot tell the two apart.
				return this.PropertyBag.Contains(BrametraEmailMessageSchema.ConversationTopic)
					? (string) this.PropertyBag[BrametraEmailMessageSchema.ConversationTopic]
					: null;
			}
			set { this.PropertyBag[BrametraEmailMessageSchema.ConversationTopic] = value; }
		}

		/// <summary>
		/// Gets or sets the single recipient defined on the From line of an email.
		/// </summary>
		public BrametraEmailAddress From
		{
			get
			{
				// Returns null rather than throwing when no From value was loaded.
				return this.PropertyBag.Contains(BrametraEmailMessageSchema.From)
					? (BrametraEmailAddress) this.PropertyBag[BrametraEmailMessageSchema.From]
					: null;
			}
			set { this.PropertyBag[BrametraEmailMessageSchema.From] = value; }
		}

		/// <summary>
		/// Internet globally unique id
		/// </summary>
		public string InternetMessageId
		{
			get
			{
				return this.PropertyBag.Contains(BrametraEmailMessageSchema.InternetMessageId)
					? (string) this.PropertyBag[BrametraEmailMessageSchema.InternetMessageId]
					: null;
			}
			set { this.PropertyBag[BrametraEmailMessageSchema.InternetMessageId] = value; }
		}

		/// <summary>
		/// Gets the list of email message ids that this message references.
		/// </summary>
		public string References
		{
			get
			{
				// References is kept as a single string, not split into separate ids.
				return this.PropertyBag.Contains(BrametraEmailMessageSchema.References)
					? (string) this.PropertyBag[BrametraEmailMessageSchema.References]
					: null;
			}
			set { this.PropertyBag[BrametraEmailMessageSchema.References] = value; }
		}

		/// <summary>
		/// Gets the single recipient defined on the Sender line of an email.
		/// </summary>
		public BrametraEmailAddress Sender
		{
			get
			{
				return this.PropertyBag.Contains(BrametraEmailMessageSchema.Sender)
					? (BrametraEmailAddress) this.PropertyBag[BrametraEmailMessageSchema.Sender]
					: null;
			}
			set { this.PropertyBag[BrametraEmailMessageSchema.Sender] = value; }
		}

		/// <summary>
		/// Gets the actual recipient of the E-Mail on the To line, Cc line, or Bcc line of an email.
		/// </summary>
		public BrametraEmailAddress ReceivedBy
		{
			get
			{
				return this.PropertyBag.Contains(BrametraEmailMessageSchema.ReceivedBy)
					? (BrametraEmailAddress) this.PropertyBag[BrametraEmailMessageSchema.ReceivedBy]
					: null;
			}
			set { this.PropertyBag[BrametraEmailMessageSchema.ReceivedBy] = value; }
		}

		/// <summary>
		/// Gets who received the message on behalf of the recipient specified in the ReceivedBy property.
		/// </summary>
		public BrametraEmailAddress ReceivedRepresenting
		{
			get
			{
				return this.PropertyBag.Contains(BrametraEmailMessageSchema.ReceivedRepresenting)
					? (BrametraEmailAddress) this.PropertyBag[BrametraEmailMessageSchema.ReceivedRepresenting]
					: null;
			}
			set { this.PropertyBag[BrametraEmailMessageSchema.ReceivedRepresenting] = value; }
		}
	}

}
