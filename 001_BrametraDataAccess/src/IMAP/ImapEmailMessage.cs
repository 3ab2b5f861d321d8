using Chilkat;
using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.IMAP
{
	/// <summary>
	/// Keeps all message fields in the inherited property bag, so absent fields read back as null
	/// rather than as defaults.
	/// </summary>
	internal class ImapEmailMessage : ImapItem, IBrametraEmailMessage, IBrametraItem
   {
      #region IBrametraEmailMessage Members

      /// <summary>
      /// The first read stores an empty collection in the bag, so callers can add recipients to the
      /// returned object and they persist; a read therefore also adds a property.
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

      /// <summary>
      /// Same lazy creation as ToRecipients: a read adds an empty Bcc collection to the bag.
      /// </summary>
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

      /// <summary>
      /// Same lazy creation as ToRecipients: a read adds an empty Cc collection to the bag.
      /// </summary>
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
      /// Stored wrapped in a binary property so the converter can read it back as Binary for the
      /// Thread-Index header.
      /// </summary>
      public byte[] ConversationIndex
      {
         get
         {
            if (!PropertyBag.Contains(BrametraEmailMessageSchema.ConversationIndex))
            {
               return null;
            }
            return ((BrametraBinaryProperty)PropertyBag[BrametraEmailMessageSchema.ConversationIndex]).Binary;
         }
         // Setting null still stores a wrapper, so the key exists afterwards and the converter
         // will try to encode its bytes.
         set { PropertyBag[BrametraEmailMessageSchema.ConversationIndex] = new BrametraBinaryProperty(value); }
      }

      public string ConversationTopic
      {
         get
         {
            if (!PropertyBag.Contains(BrametraEmailMessageSchema.ConversationTopic))
            {
               return null;
            }
            return (string)PropertyBag[BrametraEmailMessageSchema.ConversationTopic];
         }
         set { PropertyBag[BrametraEmailMessageSchema.ConversationTopic] = value; }
      }

      public BrametraEmailAddress From
      {
         get
         {
            if (!PropertyBag.Contains(BrametraEmailMessageSchema.From))
            {
               return null;
            }
            return (BrametraEmailAddress)PropertyBag[BrametraEmailMessageSchema.From];
         }
         set { PropertyBag[BrametraEmailMessageSchema.From] = value; }
      }

      /// <summary>
      /// Written out as the Message-ID header when no transport headers are present.
      /// </summary>
      public string InternetMessageId
      {
         get
         {
            if (!PropertyBag.Contains(BrametraEmailMessageSchema.InternetMessageId))
            {
               return null;
            }
            return (string)PropertyBag[BrametraEmailMessageSchema.InternetMessageId];
         }
         set { PropertyBag[BrametraEmailMessageSchema.InternetMessageId] = value; }
      }

      public string References
      {
         get
         {
            if (!PropertyBag.Contains(BrametraEmailMessageSchema.References))
            {
               return null;
            }
            return (string)PropertyBag[BrametraEmailMessageSchema.References];
         }
         set { PropertyBag[BrametraEmailMessageSchema.References] = value; }
      }

      public BrametraEmailAddress Sender
      {
         get
         {
            if (!PropertyBag.Contains(BrametraEmailMessageSchema.Sender))
            {
               return null;
            }
            return (BrametraEmailAddress)PropertyBag[BrametraEmailMessageSchema.Sender];
         }
         set { PropertyBag[BrametraEmailMessageSchema.Sender] = value; }
      }

      public BrametraEmailAddress ReceivedBy
      {
         get
         {
            if (!PropertyBag.Contains(BrametraEmailMessageSchema.ReceivedBy))
            {
               return null;
            }
            return (BrametraEmailAddress)PropertyBag[BrametraEmailMessageSchema.ReceivedBy];
         }
         set { PropertyBag[BrametraEmailMessageSchema.ReceivedBy] = value; }
      }

      public BrametraEmailAddress ReceivedRepresenting
      {
         get
         {
            if (!PropertyBag.Contains(BrametraEmailMessageSchema.ReceivedRepresenting))
            {
               return null;
            }
            return (BrametraEmailAddress)PropertyBag[BrametraEmailMessageSchema.ReceivedRepresenting];
         }
         set { PropertyBag[BrametraEmailMessageSchema.ReceivedRepresenting] = value; }
      }

      #endregion

      public ImapEmailMessage(ImapDataService dataService, ImapItemId itemId) : base(dataService, itemId)
      {
      }

      public ImapEmailMessage(ImapDataService dataService, ImapItemId itemId, Email email) : base(dataService, itemId, email)
      {
      }

      public ImapEmailMessage(ImapDataService dataService, Email email) : base(dataService, email)
      {
      }

      /// <summary>
      /// Starts from an empty Chilkat email with no item id, so no UniqueId property is set.
      /// </summary>
      public ImapEmailMessage(ImapDataService dataService) : base(dataService, new Email())
      {
      }
   }
}
