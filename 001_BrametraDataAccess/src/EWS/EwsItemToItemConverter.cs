using System;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;
using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.EWS
{
    /// <summary>
    /// Builds a new, unsaved EWS item from any common item, the reverse of EwsItem's constructor:
    /// the bag is copied through Translater's property map (properties without an EWS counterpart
    /// are left out), the body and the received-by addresses are written the way EwsItem and
    /// EwsEmailMessage read them, and file and item attachments are added.
    /// </summary>
    internal class EwsItemToItemConverter
    {
        private ExchangeService service_;

        public EwsItemToItemConverter(ExchangeService service)
        {
            service_ = service;
        }

        public Item Convert(BrametraItem item)
        {
            Item ewsItem;
            if (item is IBrametraAppointment)
            {
                ewsItem = new Appointment(service_);
            }
            else if (item is IBrametraContactGroup && service_.RequestedServerVersion != ExchangeVersion.Exchange2007_SP1)
            {
                ewsItem = new ContactGroup(service_);
            }
            else if (item is IBrametraContact || item is IBrametraContactGroup)
            {
                // Exchange 2007 has no contact groups; the caller turns them into contacts.
                ewsItem = new Contact(service_);
            }
            else if (item is IBrametraTask)
            {
                ewsItem = new Microsoft.Exchange.WebServices.Data.Task(service_);
            }
            else
            {
                ewsItem = new EmailMessage(service_);
            }

            CopyItem(item, ewsItem);
            return ewsItem;
        }

        /// <summary>
        /// Fills an EWS item, new or embedded in an item attachment, from a common item.
        /// </summary>
        private void CopyItem(BrametraItem item, Item ewsItem)
        {
            foreach (KeyValuePair<BrametraPropertyDefinition, object> kv in item.PropertyBag.Properties)
            {
                if (SkipCopyingProperty(kv.Key))
                {
                    continue;
                }

                // A contact group written as a contact keeps the contact's own class.
                if (ReferenceEquals(kv.Key, BrametraItemSchema.ItemClass) && item is IBrametraContactGroup && !(ewsItem is ContactGroup))
                {
                    continue;
                }

                PropertyDefinitionBase pdb = Translater.TranslatePropertyDefinition(kv.Key);
                if (pdb == null)
                {
                    continue;
                }

                try
                {
                    ExtendedPropertyDefinition epd = pdb as ExtendedPropertyDefinition;
                    if (epd != null)
                    {
                        ewsItem.SetExtendedProperty(epd, TranslateExtendedPropertyValue(kv.Value));
                    }
                    else if (ReferenceEquals(pdb, ItemSchema.Subject))
                    {
                        ewsItem.Subject = (string)kv.Value;
                    }
                    else if (ReferenceEquals(pdb, ItemSchema.ItemClass))
                    {
                        ewsItem.ItemClass = (string)kv.Value;
                    }
                    else if (ReferenceEquals(pdb, ItemSchema.Body))
                    {
                        CopyBody((BrametraMessageBody)kv.Value, ewsItem);
                    }
                    else if (kv.Value is BrametraEmailAddressCollection)
                    {
                        // Recipient lists are filled in place, as EWS hands them out.
                        EmailMessage message = (EmailMessage)ewsItem;
                        EmailAddressCollection recipients = ReferenceEquals(pdb, EmailMessageSchema.ToRecipients) ? message.ToRecipients
                            : ReferenceEquals(pdb, EmailMessageSchema.CcRecipients) ? message.CcRecipients : message.BccRecipients;
                        foreach (BrametraEmailAddress address in (BrametraEmailAddressCollection)kv.Value)
                        {
                            recipients.Add(Translater.TranslateEmailAddress(address));
                        }
                    }
                    else
                    {
                        ewsItem.PropertyBag.Properties[(PropertyDefinition)pdb] = Translater.TranslateBrametraObject(kv.Value);
                    }
                }
                catch (Exception)
                {
                    // A value that cannot be translated is left out, as EwsItem does when reading.
                }
            }

            IBrametraEmailMessage emailMessage = item as IBrametraEmailMessage;
            if (emailMessage != null)
            {
                CopyEmailAddress(emailMessage.ReceivedBy, ewsItem, ItemProperty.PidTagReceivedByName,
                    ItemProperty.PidTagReceivedByEmailAddress, ItemProperty.PidTagReceivedByAddressType);
                CopyEmailAddress(emailMessage.ReceivedRepresenting, ewsItem, ItemProperty.PidTagReceivedRepresentingName,
                    ItemProperty.PidTagReceivedRepresentingEmailAddress, ItemProperty.PidTagReceivedRepresentingAddressType);
            }

            CopyAttachments(item, ewsItem);
        }

        /// <summary>
        /// Attachments are added separately; occurrence lists are computed by the server.
        /// </summary>
        private bool SkipCopyingProperty(BrametraPropertyDefinition propertyDefinition)
        {
            return ReferenceEquals(propertyDefinition, BrametraItemSchema.Attachments)
                || ReferenceEquals(propertyDefinition, BrametraAppointmentSchema.ModifiedOccurrences)
                || ReferenceEquals(propertyDefinition, BrametraAppointmentSchema.DeletedOccurrences);
        }

        /// <summary>
        /// Reverse of the value handling in EwsItem.ParseAllProperties: enums go back to their
        /// MAPI numbers (file-under to its EWS string), wrapped binaries to their bytes, the
        /// unique id to its text.
        /// </summary>
        private object TranslateExtendedPropertyValue(object value)
        {
            if (value is BrametraFileUnderId)
            {
                return Translater.TranslateFileUnderId((BrametraFileUnderId)value);
            }

            if (value is Enum)
            {
                return System.Convert.ToInt32(value);
            }

            if (value is BrametraUniqueId)
            {
                return value.ToString();
            }

            IBrametraBinaryProperty binaryProperty = value as IBrametraBinaryProperty;
            if (binaryProperty != null)
            {
                return binaryProperty.Binary;
            }

            IBrametraBinaryArrayProperty binaryArrayProperty = value as IBrametraBinaryArrayProperty;
            if (binaryArrayProperty != null)
            {
                return binaryArrayProperty.BinaryArray;
            }

            return Translater.TranslateBrametraObject(value);
        }

        /// <summary>
        /// HTML wins over plain text, as in TranslateMessageBody. A body held only as compressed
        /// RTF is written as the RTF property, from which Exchange builds the other forms.
        /// </summary>
        private void CopyBody(BrametraMessageBody body, Item ewsItem)
        {
            if (body.Html != null)
            {
                ewsItem.Body = new MessageBody(BodyType.HTML, body.Html);
            }
            else if (body.PlainText != null)
            {
                ewsItem.Body = new MessageBody(BodyType.Text, body.PlainText);
            }
            else if (body.RtfCompressed != null)
            {
                ewsItem.SetExtendedProperty(new ExtendedPropertyDefinition(ItemProperty.PidTagRtfCompressed.Tag(), MapiPropertyType.Binary), body.RtfCompressed);
            }
        }

        /// <summary>
        /// Writes the parts of an address that are set; EwsEmailMessage reads them back from the
        /// same tags.
        /// </summary>
        private void CopyEmailAddress(BrametraEmailAddress address, Item ewsItem, ItemProperty nameTag, ItemProperty addressTag, ItemProperty routingTypeTag)
        {
            if (address == null)
            {
                return;
            }

            if (address.Name != null)
            {
                ewsItem.SetExtendedProperty(new ExtendedPropertyDefinition(nameTag.Tag(), MapiPropertyType.String), address.Name);
            }

            if (address.Address != null)
            {
                ewsItem.SetExtendedProperty(new ExtendedPropertyDefinition(addressTag.Tag(), MapiPropertyType.String), address.Address);
            }

            if (address.RoutingType != null)
            {
                ewsItem.SetExtendedProperty(new ExtendedPropertyDefinition(routingTypeTag.Tag(), MapiPropertyType.String), address.RoutingType);
            }
        }

        /// <summary>
        /// Only file and item attachments are carried over, as in TranslateAttachmentCollection.
        /// An item attachment without its item is skipped.
        /// </summary>
        private void CopyAttachments(BrametraItem item, Item ewsItem)
        {
            foreach (BrametraAttachment attachment in item.Attachments)
            {
                BrametraFileAttachment fileAttachment = attachment as BrametraFileAttachment;
                if (fileAttachment != null)
                {
                    FileAttachment ewsFileAttachment = ewsItem.Attachments.AddFileAttachment(fileAttachment.Name, fileAttachment.Content);
                    ewsFileAttachment.ContentId = fileAttachment.ContentId;
                    ewsFileAttachment.ContentType = fileAttachment.ContentType;
                    ewsFileAttachment.IsInline = fileAttachment.IsInline;
                    continue;
                }

                BrametraItemAttachment itemAttachment = attachment as BrametraItemAttachment;
                if (itemAttachment != null && itemAttachment.Item != null)
                {
                    ItemAttachment ewsItemAttachment = AddItemAttachment(ewsItem.Attachments, itemAttachment.Item);
                    ewsItemAttachment.Name = itemAttachment.Name;
                    CopyItem(itemAttachment.Item, ewsItemAttachment.Item);
                }
            }
        }

        /// <summary>
        /// The embedded item gets the same EWS type that Convert would give it.
        /// </summary>
        private ItemAttachment AddItemAttachment(AttachmentCollection attachments, BrametraItem item)
        {
            if (item is IBrametraAppointment)
            {
                return attachments.AddItemAttachment<Appointment>();
            }

            if (item is IBrametraContactGroup && service_.RequestedServerVersion != ExchangeVersion.Exchange2007_SP1)
            {
                return attachments.AddItemAttachment<ContactGroup>();
            }

            if (item is IBrametraContact || item is IBrametraContactGroup)
            {
                return attachments.AddItemAttachment<Contact>();
            }

            if (item is IBrametraTask)
            {
                return attachments.AddItemAttachment<Microsoft.Exchange.WebServices.Data.Task>();
            }

            return attachments.AddItemAttachment<EmailMessage>();
        }
    }
}
