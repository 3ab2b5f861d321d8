namespace Brametra.DataAccess.EDB
{
	using System;
    using Common;


    /// <summary>
    /// Message item whose values live in the inherited property bag; absent scalar and address
    /// properties read as null rather than throwing.
    /// </summary>
    internal class EdbEmailMessage : EdbItem, IBrametraEmailMessage
	{
		/// <summary>
		/// Recipient lists are created on first read and stored, so callers can add to the returned
		/// collection and later reads see the same instance.
		/// </summary>
		public BrametraEmailAddressCollection ToRecipients
		{
			get
			{
				if (!PropertyBag.Contains(BrametraEmailMessageSchema.ToRecipients))
				{
					PropertyBag[BrametraEmailMessageSchema.ToRecipients] = new BrametraEmailAddressCollection();
				}
				return (BrametraEmailAddressCollection)PropertyBag[BrametraEmailMessageSchema.ToRecipients];
			}
		}

		public BrametraEmailAddressCollection BccRecipients
		{
			get
			{
				if (!PropertyBag.Contains(BrametraEmailMessageSchema.BccRecipients))
				{
					PropertyBag[BrametraEmailMessageSchema.BccRecipients] = new BrametraEmailAddressCollection();
				}

				return (BrametraEmailAddressCollection)PropertyBag[BrametraEmailMessageSchema.BccRecipients];
			}
		}

		public BrametraEmailAddressCollection CcRecipients
		{
			get
			{
				if (!PropertyBag.Contains(BrametraEmailMessageSchema.CcRecipients))
				{
					PropertyBag[BrametraEmailMessageSchema.CcRecipients] = new BrametraEmailAddressCollection();
				}

				return (BrametraEmailAddressCollection)PropertyBag[BrametraEmailMessageSchema.CcRecipients];
			}
		}

		/// <summary>
		/// Stored wrapped in a binary property object, so the getter unwraps it; a null value is
		/// still wrapped on set.
		/// </summary>
		public byte[] ConversationIndex
		{
			get
			{
				if (PropertyBag.Contains(BrametraEmailMessageSchema.ConversationIndex))
				{
                    return ((BrametraBinaryProperty)PropertyBag[BrametraEmailMessageSchema.ConversationIndex]).Binary;
				}

				return null;
			}
			set
			{
				PropertyBag[BrametraEmailMessageSchema.ConversationIndex] = new BrametraBinaryProperty(value);
			}
		}

		public string ConversationTopic
		{
			get
			{
				if (PropertyBag.Contains(BrametraEmailMessageSchema.ConversationTopic))
				{
					return (string)PropertyBag[BrametraEmailMessageSchema.ConversationTopic];
				}

				return null;
			}
			set
			{
				PropertyBag[BrametraEmailMessageSchema.ConversationTopic] = value;
			}
		}

		/// <summary>
		/// Sender, ReceivedBy and ReceivedRepresenting follow the same rule: unset reads as null,
		/// and assigning null stores a null entry rather than removing the key.
		/// </summary>
		public BrametraEmailAddress From
        {
			get
			{
				if (PropertyBag.Contains(BrametraEmailMessageSchema.From))
				{
					return (BrametraEmailAddress)PropertyBag[BrametraEmailMessageSchema.From];
				}

				return null;
			}
			set
			{
				PropertyBag[BrametraEmailMessageSchema.From] = value;
			}
		}

		public string InternetMessageId
		{
			get
			{
				if (PropertyBag.Contains(BrametraEmailMessageSchema.InternetMessageId))
				{
					return (string)PropertyBag[BrametraEmailMessageSchema.InternetMessageId];
				}

				return null;
			}
			set
			{
				PropertyBag[BrametraEmailMessageSchema.InternetMessageId] = value;
			}
		}

		public string References
		{
			get
			{
				if (PropertyBag.Contains(BrametraEmailMessageSchema.References))
				{
					return (string)PropertyBag[BrametraEmailMessageSchema.References];
				}

				return null;
			}
			set
			{
				PropertyBag[BrametraEmailMessageSchema.References] = value;
			}
		}

		public BrametraEmailAddress Sender
		{
			get
			{
				if (PropertyBag.Contains(BrametraEmailMessageSchema.Sender))
				{
					return (BrametraEmailAddress)PropertyBag[BrametraEmailMessageSchema.Sender];
				}

				return null;
			}
			set
			{
				PropertyBag[BrametraEmailMessageSchema.Sender] = value;
			}
		}

		public BrametraEmailAddress ReceivedBy
		{
			get
			{
				if (PropertyBag.Contains(BrametraEmailMessageSchema.ReceivedBy))
				{
					return (BrametraEmailAddress)PropertyBag[BrametraEmailMessageSchema.ReceivedBy];
				}

				return null;
			}
			set
			{
				PropertyBag[BrametraEmailMessageSchema.ReceivedBy] = value;
			}
		}

		public BrametraEmailAddress ReceivedRepresenting
		{
			get
			{
				if (PropertyBag.Contains(BrametraEmailMessageSchema.ReceivedRepresenting))
				{
					return (BrametraEmailAddress)PropertyBag[BrametraEmailMessageSchema.ReceivedRepresenting];
				}

				return null;
			}
			set
			{
				PropertyBag[BrametraEmailMessageSchema.ReceivedRepresenting] = value;
			}
		}
        
		/// <summary>
		/// Attachments collection and empty body are set up by the base constructor before any
		/// property here is read.
		/// </summary>
		public EdbEmailMessage(EdbDataService dataService, EdbItemId itemId) : base(dataService, itemId) { }
	}
}
