using Chilkat;
using Brametra.DataAccess.Common;
using Brametra.DataAccess.Common.ConversionAlgorithms;
using System.Text;
using System.Collections.Generic;

namespace Brametra.DataAccess.IMAP
{
	/// <summary>
	/// Holds state in fields, so one instance must not convert two items at once.
	/// </summary>
	internal class BrametraItemToChilkatEmailConverter
	{
		private Email email_;
		private BrametraPropertyBag propertyBag_;

		public Email Convert(BrametraItem brametraItem)
		{
			propertyBag_ = brametraItem.GetAllProperties();

			email_ = new Email();
			// Signed S/MIME items are rebuilt byte for byte from the stored headers and the single
			// attachment holding the MIME body, so re-encoding cannot change the signed content.
			if (brametraItem.ItemClass == "IPM.Note.SMIME.MultipartSigned")
			{
				CreateInternetFormatMessage();
			}
			else if (brametraItem.ItemClass == "IPM.Appointment")
			{
				ICalendarSimple iCalendarSimple = new AppointmentObjectToiCalendar((brametraItem as IBrametraAppointment));
				string ics = iCalendarSimple.Convert();
				CopyPropertiesFromPropertyBagToEmailObject();
				email_.AddiCalendarAlternativeBody(ics, "PUBLISH");
			}
			else if (brametraItem.ItemClass == "IPM.Contact")
			{
				IBrametraContact contact = brametraItem as IBrametraContact;
				vCardSimple vCardSimple = new ContactTovCard(contact);
				string vcf = vCardSimple.Convert();
				// The vCard is the first attachment, so index 0 addresses it when adding the
				// transfer-encoding header.
				bool success = email_.AddDataAttachment2(contact.DisplayName + ".vcf", Encoding.UTF8.GetBytes(vcf), "text/x-vcard");
                if(success)
				{
					email_.AddAttachmentHeader(0, "Content-Transfer-Encoding", "base64");
				}
				email_.Subject = contact.DisplayName;
				CopyPropertiesFromPropertyBagToEmailObject();
            }
            else
			{
				CopyPropertiesFromPropertyBagToEmailObject();
			}

            // Runs for every item class, including signed messages, so the id header appears even
            // on rebuilt MIME.
            CopyUniqueId();

			return email_;
		}

		private void CreateInternetFormatMessage()
		{
			List<byte> internetFormatMessageContent = new List<byte>();
			
			// Without stored headers, or unless there is exactly one file attachment, the email
			// stays empty.
			if (!propertyBag_.Contains(BrametraItemSchema.TransportMessageHeaders))
			{
				return;
			}

			string headers = (string)propertyBag_[BrametraItemSchema.TransportMessageHeaders];
			byte[] headersBytes = Encoding.ASCII.GetBytes(headers);
			internetFormatMessageContent.AddRange(headersBytes);

			BrametraAttachmentCollection col = (BrametraAttachmentCollection) propertyBag_[BrametraItemSchema.Attachments];
			if (col.Count == 1)
			{
				BrametraFileAttachment attachment = col[0] as BrametraFileAttachment;
				if (attachment != null)
				{
					internetFormatMessageContent.AddRange(attachment.Content);
					email_.SetFromMimeBytes(internetFormatMessageContent.ToArray());
				}
			}
		}

		private void CopyPropertiesFromPropertyBagToEmailObject()
		{
			// Stored transport headers take priority; item properties become headers only when
			// there are none.
			if (!CopyMessageHeaders())
			{
				CreateMessageHeadersFromProperties();
			}

			CopyBody();

			CopyAttachmentsToEmailObject();
		}

		private void CopyAttachmentsToEmailObject()
		{
			foreach (BrametraAttachment attachment in (BrametraAttachmentCollection)propertyBag_[BrametraItemSchema.Attachments])
			{
			   BrametraFileAttachment fileAttachment = attachment as BrametraFileAttachment;
			   if (fileAttachment != null)
			   {
               email_.AddDataAttachment(fileAttachment.Name, fileAttachment.Content);
			   }
			}
		}

		private bool CopyMessageHeaders()
		{
			if (!propertyBag_.Contains(BrametraItemSchema.TransportMessageHeaders))
			{
				return false;
			}

			BrametraInternetMessageHeaderCollection brametraInternetMessageHeaderCollection = new BrametraInternetMessageHeaderCollection();
			brametraInternetMessageHeaderCollection.LoadFromString((string)propertyBag_[BrametraItemSchema.TransportMessageHeaders]);
			foreach (BrametraInternetMessageHeader brametraInternetMessageHeader in brametraInternetMessageHeaderCollection)
			{
				if (SkipHeader(brametraInternetMessageHeader.Name))
				{
					continue;
				}

				if (OverwriteHeader(brametraInternetMessageHeader.Name))
				{
					email_.AddHeaderField(brametraInternetMessageHeader.Name, brametraInternetMessageHeader.Value);
				}
				else
				{
					email_.AddHeaderField2(brametraInternetMessageHeader.Name, brametraInternetMessageHeader.Value);
				}
			}
			return true;
		}

		private bool SkipHeader(string headerName)
		{
			string lowerHeaderName = headerName.ToLower();
			// These headers describe the original MIME structure; Chilkat creates its own from the
			// body and attachments built here.
			if (lowerHeaderName == "mime-version" || lowerHeaderName == "content-type" || lowerHeaderName == "content-transfer-encoding")
			{
				return true;
			}

			return false;
		}

		private bool OverwriteHeader(string headerName)
		{
			string lowerHeaderName = headerName.ToLower();
			// Message-ID and X-Priority replace the existing value, while other headers are added
			// alongside any with the same name, so repeats such as Received survive.
			if (lowerHeaderName == "message-id" || lowerHeaderName == "x-priority")
			{
				return true;
			}

			return false;
		}

		private void CreateMessageHeadersFromProperties()
		{
			foreach (KeyValuePair<BrametraPropertyDefinition, object> kvp in propertyBag_.Properties)
			{
				// Matching is on the property definition's name; properties not listed here are
				// not written as headers.
				switch (kvp.Key.ToString())
				{
					case "Subject":
						email_.Subject = (string) kvp.Value;
						break;
					case "Importance":
					{
						SetXPriorityHeader((BrametraImportance) kvp.Value);
						break;
					}
					case "ToRecipients":
					{
						SetToRecipients((BrametraEmailAddressCollection)kvp.Value);
						break;
					}
					case "CcRecipients":
					{
						SetCcRecipients((BrametraEmailAddressCollection) kvp.Value);
						break;
					}
					case "BccRecipients":
					{
						SetBccRecipients((BrametraEmailAddressCollection) kvp.Value);
						break;
					}
					case "From":
						BrametraEmailAddress emailAddress = (BrametraEmailAddress) kvp.Value;
					   email_.FromName = emailAddress.Name;
					   email_.FromAddress = emailAddress.Address;
						break;
					case "DateTimeSent":
						email_.EmailDateStr = InternetMessageDateTime.CreateFrom((System.DateTime)kvp.Value);
						break;
					case "InternetMessageId":
					   email_.AddHeaderField("Message-ID", (string)kvp.Value);
						break;
					case "References":
					   email_.AddHeaderField("References", (string) kvp.Value);
						break;
					case "InReplyTo":
					   email_.AddHeaderField("In-Reply-To", (string)kvp.Value);
						break;
					case "ConversationIndex":
					   // The conversation index is sent base64-encoded as Thread-Index.
					   email_.AddHeaderField("Thread-Index", System.Convert.ToBase64String(((BrametraBinaryProperty)kvp.Value).Binary));
						break;
					case "ConversationTopic":
						email_.AddHeaderField("Thread-Topic", (string)kvp.Value);
						break;
					case "Sensitivity":
						SetSensitivityHeader((BrametraSensitivity)kvp.Value);
						break;
				}
			}
		}

		private void SetSensitivityHeader(BrametraSensitivity sensitivity)
		{
			switch (sensitivity)
			{
				case BrametraSensitivity.Personal:
					email_.AddHeaderField("Sensitivity", "Personal");
					break;
				case BrametraSensitivity.Private:
					email_.AddHeaderField("Sensitivity", "Private");
					break;
				case BrametraSensitivity.Confidential:
					email_.AddHeaderField("Sensitivity", "Company-Confidential");
					break;
				case BrametraSensitivity.Normal:
					// Do not add any header because normal is the default.
					break;
			}
		}

		private void SetToRecipients(BrametraEmailAddressCollection brametraEmailAddressCollection)
		{
			foreach (var emailAddress in brametraEmailAddressCollection)
			{
			   email_.AddTo(emailAddress.Name, emailAddress.Address);
			}
		}

		private void SetCcRecipients(BrametraEmailAddressCollection brametraEmailAddressCollection)
		{
			foreach (var emailAddress in brametraEmailAddressCollection)
			{
			   email_.AddCC(emailAddress.Name, emailAddress.Address);
			}
		}

		private void SetBccRecipients(BrametraEmailAddressCollection brametraEmailAddressCollection)
		{
			foreach (var emailAddress in brametraEmailAddressCollection)
			{
			   email_.AddBcc(emailAddress.Name, emailAddress.Address);
			}
		}

		private void SetXPriorityHeader(BrametraImportance brametraImportance)
		{
			switch (brametraImportance)
			{
				case BrametraImportance.Low:
					// Importance maps to X-Priority values 4, 3 and 2 for low, normal and high.
					email_.AddHeaderField("X-Priority", "4 (Low)");
               break;
				case BrametraImportance.Normal:
					email_.AddHeaderField("X-Priority", "3 (Normal)");
               break;
				case BrametraImportance.High:
					email_.AddHeaderField("X-Priority", "2 (High)");
               break;
			}
		}

		private void CopyBody()
		{
			if (propertyBag_.Contains(BrametraItemSchema.Body))
			{
				BrametraMessageBody messageBody = propertyBag_[BrametraItemSchema.Body] as BrametraMessageBody;
				if (messageBody != null)
				{
					// Email object is not able to handle an email with RTF body: so convert
					// the RTF body to either HTML or plain text.
					if (messageBody.PlainText != null)
					{
						// Plain text alone makes a single-part body; with HTML or RTF as well it
						// becomes a multipart alternative, and RTF is converted to HTML first.
						if (messageBody.Html == null && messageBody.RtfCompressed == null)
						{
							// only plain text
							email_.Body = messageBody.PlainText;
						}
						else
						{
							// both plain text and html
							email_.AddPlainTextAlternativeBody(messageBody.PlainText);
							if (messageBody.Html != null)
							{
								email_.AddHtmlAlternativeBody(messageBody.Html);
							}
							else
							{
								email_.AddHtmlAlternativeBody(messageBody.ConvertRtfCompressedToHtml());
							}
						}
					}
					else if (messageBody.Html != null)
					{
						// only html
						email_.Charset = "utf-8";
						email_.SetHtmlBody(messageBody.Html);
					}
					else if (messageBody.RtfCompressed != null)
					{
						// only RTF, converted to html
						email_.Charset = "utf-8";
						email_.SetHtmlBody(messageBody.ConvertRtfCompressedToHtml());
					}
				}
			}
		}

		private void CopyUniqueId()
      {
         BrametraUniqueId uniqueId = propertyBag_.Contains(BrametraItemSchema.UniqueId) ? (BrametraUniqueId)propertyBag_[BrametraItemSchema.UniqueId] : null;
         if (uniqueId != null)
         {
			   // Carries the item's unique id in a custom header so the copied message can be
			   // matched to its source.
			   email_.AddHeaderField("ScramUniqueId", uniqueId.ToString());
         }
		}
	}
}
