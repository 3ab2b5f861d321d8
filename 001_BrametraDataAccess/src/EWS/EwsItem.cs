using System;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;

using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.EWS
{
    /// <summary>
    /// Generic EWS item. The constructor turns the EWS property bag into the common property bag
    /// and derives a unique id and body parts from it.
    /// </summary>
    internal class EwsItem : BrametraItem
    {
        private EwsItemId itemId_;

        public override BrametraItemId Id
        {
            get
            {
                return itemId_;
            }
        }

        public EwsItem(EwsDataService dataService) : base(dataService)
        {
        }

        public EwsItem(EwsDataService dataService, Item item) : this(dataService)
        {
            // Only the unique id string is kept from the EWS id. A null id produces an EwsItemId
            // whose ItemID is null.
            itemId_ = new EwsItemId(item.Id);

            // Must run before FindUniqueId, which reads SearchKey, ChangeKey and LastModifiedTime
            // from the bag filled here.
            ParseAllProperties(item);

            FindUniqueId(item);

            ParseMessageBody(item);
        }

        internal void SetId(EwsItemId id)
        {
            itemId_ = id;
        }

        private void ParseAllProperties(Item item)
        {
            // Collects one line for each extended property that fails to translate; nothing reads
            // it in this method.
            string errorString = "";
            string debugKeyString = "";

            foreach(var kv in item.PropertyBag.Properties)
            {
                try
                {
                    if (SkipParsingProperty(kv.Key))
                    {
                        continue;
                    }

                    if (ReferenceEquals(kv.Key, ServiceObjectSchema.ExtendedProperties))
                    {
                        ExtendedPropertyCollection extendedProperties = kv.Value as ExtendedPropertyCollection;
                        if (extendedProperties != null)
                        {
                            foreach (ExtendedProperty extProp in extendedProperties)
                            {
                                if (SkipParsingProperty(extProp.PropertyDefinition))
                                {
                                    continue;
                                }

                                if (extProp.Value != null)
                                {
                                    try
                                    {
                                        // Records which step failed, key translation or value
                                        // conversion, for the error text.
                                        debugKeyString = "Key: ";
                                        BrametraPropertyDefinition key = Translater.TranslateExtendedPropertyDefinition(extProp.PropertyDefinition);

                                        debugKeyString = "Value: ";
                                        switch (key.Name)
                                        {
                                            case "FlagStatus":
                                                PropertyBag[key] = (BrametraFlagStatus)extProp.Value;
                                                break;
                                            case "FollowupIcon":
                                                PropertyBag[key] = (BrametraFollowupIcon)extProp.Value;
                                                break;
                                            case "TaskStatus":
                                                PropertyBag[key] = (BrametraTaskStatus)extProp.Value;
                                                break;
                                            case "TaskMode":
                                                PropertyBag[key] = (BrametraTaskMode)extProp.Value;
                                                break;
                                            case "IconIndex":
                                                PropertyBag[key] = (BrametraIconIndex)extProp.Value;
                                                break;
                                            case "NoteColor":
                                                PropertyBag[key] = (BrametraStickyNoteColor)extProp.Value;
                                                break;
                                            case "RecurrenceType":
                                                PropertyBag[key] = (BrametraRecurrenceType)extProp.Value;
                                                break;
                                            case "ToDoItemFlags":
                                                {
                                                    // A flags value of zero leaves the property absent
                                                    // instead of storing an empty flag set.
                                                    if ((int)extProp.Value == 0)
                                                    {
                                                        // don't set value with empty todo flags
                                                        break;
                                                    }

                                                    PropertyBag[key] = (BrametraToDoItemFlags)extProp.Value;
                                                }
                                                break;
                                            case "MeetingType":
                                                {
                                                    PropertyBag[key] = (BrametraMeetingType)extProp.Value;
                                                }
                                                break;
                                            case "FileUnderId":
                                                {
                                                    PropertyBag[key] = Translater.TranslateFileUnderId((String)extProp.Value);
                                                }
                                                break;
                                            case "BusyStatus":
                                                {
                                                    BrametraBusyStatus? busyStatus = Translater.TranslateBusyStatus(((LegacyFreeBusyStatus)extProp.Value).ToString());
                                                    // Values the translator cannot map are left out
                                                    // rather than stored as null.
                                                    if (busyStatus == null)
                                                    {
                                                        break;
                                                    }

                                                    PropertyBag[key] = busyStatus;
                                                }
                                                break;
                                            case "IntendedBusyStatus":
                                                {
                                                    BrametraBusyStatus? busyStatus = Translater.TranslateBusyStatus(((LegacyFreeBusyStatus)extProp.Value).ToString());
                                                    if (busyStatus == null)
                                                    {
                                                        break;
                                                    }

                                                    PropertyBag[key] = busyStatus;
                                                }
                                                break;
                                            case "StartTimeZone":
                                                {
                                                    PropertyBag[key] = new BrametraTimeZoneDefinition((byte[])extProp.Value);
                                                }
                                                break;
                                            case "EndTimeZone":
                                                {
                                                    PropertyBag[key] = new BrametraTimeZoneDefinition((byte[])extProp.Value);
                                                }
                                                break;
                                            case "OneOffMembers":
                                                {
                                                    PropertyBag[key] = new BrametraOneOffMembers((byte[][])extProp.Value);
                                                }
                                                break;
                                            default:
                                                PropertyBag[key] = Translater.TranslateExchangeObject(this, extProp.Value);
                                                break;
                                        }
                                    }
                                    catch
                                    {
                                        // Ignore this exceptions as usual.
                                        errorString += debugKeyString + extProp.PropertyDefinition?.ToString() + ": " + extProp.Value.GetType().ToString() + "\n";
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        debugKeyString = "Key: ";
                        BrametraPropertyDefinition key = Translater.TranslatePropertyDefinition(kv.Key);

                        debugKeyString = "Value: ";
                        PropertyBag[key] = Translater.TranslateExchangeObject(this, kv.Value);

                        // Owned values get a back reference to this item so they can reach it
                        // later.
                        IBrametraOwnedProperty brametraOwnedProperty = PropertyBag[key] as IBrametraOwnedProperty;
                        if (brametraOwnedProperty != null)
                        {
                            brametraOwnedProperty.Owner = this;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// These properties are left out of the bag, so they are never copied to another item. The
        /// id is handled separately through itemId_.
        /// </summary>
        private bool SkipParsingProperty(PropertyDefinition propertyDefinition)
        {
            // Skip parsing Id
            if (ReferenceEquals(propertyDefinition, ItemSchema.Id))
            {
                return true;
            }

            // Skip parsing 'Culture' property
            if (ReferenceEquals(propertyDefinition, ItemSchema.Culture))
            {
                return true;
            }

            // Skip parsing 'LastModifiedName' property
            if (ReferenceEquals(propertyDefinition, ItemSchema.LastModifiedName))
            {
                return true;
            }

            // Skip parsing 'AllowNewTimeProposal' property
            if (ReferenceEquals(propertyDefinition, Microsoft.Exchange.WebServices.Data.AppointmentSchema.AllowNewTimeProposal))
            {
                return true;
            }

            // Skip parsing 'AppointmentSequenceNumber' property
            if (ReferenceEquals(propertyDefinition, Microsoft.Exchange.WebServices.Data.AppointmentSchema.AppointmentSequenceNumber))
            {
                return true;
            }

            // Skip parsing 'ConferenceType' property. Note the same property is called ConferencingType in MAPI
            if (ReferenceEquals(propertyDefinition, Microsoft.Exchange.WebServices.Data.AppointmentSchema.ConferenceType))
            {
                return true;
            }

            // Skip parsing 'Duration' property. In MAPI this can be calculated from EndTime and StartTime
            if (ReferenceEquals(propertyDefinition, Microsoft.Exchange.WebServices.Data.AppointmentSchema.Duration))
            {
                return true;
            }

            // Skip parsing 'IsResponseRequested' property
            if (ReferenceEquals(propertyDefinition, Microsoft.Exchange.WebServices.Data.AppointmentSchema.IsResponseRequested))
            {
                return true;
            }

            // Skip parsing 'IsOnlineMeeting' property
            if (ReferenceEquals(propertyDefinition, Microsoft.Exchange.WebServices.Data.AppointmentSchema.IsOnlineMeeting))
            {
                return true;
            }

            // Skip parsing 'AdjacentMeetingCount' property
            if (ReferenceEquals(propertyDefinition, Microsoft.Exchange.WebServices.Data.AppointmentSchema.AdjacentMeetingCount))
            {
                return true;
            }

            // Skip parsing 'ConflictingMeetingCount' property
            if (ReferenceEquals(propertyDefinition, Microsoft.Exchange.WebServices.Data.AppointmentSchema.ConflictingMeetingCount))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Skips specific appointment and task named properties, and any tagged property that the
        /// email constructor or ParseMessageBody reads separately.
        /// </summary>
        private bool SkipParsingProperty(ExtendedPropertyDefinition extProp)
        {
            if (extProp.PropertySetId != null || extProp.PropertySet != null)
            {
                if ((extProp.PropertySetId != null && extProp.PropertySetId.Value.Equals(PropertySets.PSETID_Appointment)) ||
                    (extProp.PropertySet != null && extProp.PropertySet.Equals(DefaultExtendedPropertySet.Appointment)))
                {
                    if (extProp.Id != null)
                    {
                        switch (extProp.Id.Value)
                        {
                            case 0x8216:
                                return true;
                            case 0x8233:
                                return true;
                            default:
                                break;
                        }
                    }
                }
                else if ((extProp.PropertySetId != null && extProp.PropertySetId.Value.Equals(PropertySets.PSETID_Task)) ||
                    (extProp.PropertySet != null && extProp.PropertySet.Equals(DefaultExtendedPropertySet.Task)))
                {
                    if (extProp.Id != null)
                    {
                        switch (extProp.Id.Value)
                        {
                            case 0x8116:
                                return true;
                            default:
                                break;
                        }
                    }
                }
            }
            else if (extProp.Tag != null)
            {
                switch ((MessageConstants)extProp.Tag)
                {
                    case MessageConstants.PR_RECEIVED_BY_NAME:
                    case MessageConstants.PR_RECEIVED_BY_ADDRTYPE:
                    case MessageConstants.PR_RECEIVED_BY_EMAIL_ADDRESS:
                    case MessageConstants.PR_SENT_REPRESENTING_NAME:
                    case MessageConstants.PR_SENT_REPRESENTING_ADDRTYPE:
                    case MessageConstants.PR_SENT_REPRESENTING_EMAIL_ADDRESS:
                    case MessageConstants.PR_RTF_IN_SYNC:
                    case MessageConstants.PR_BODY:
                    case MessageConstants.PR_RTF_COMPRESSED:
                    case MessageConstants.PR_BODY_HTML:
                    case MessageConstants.PR_NATIVE_BODY:
                    case MessageConstants.PR_INTERNET_CPID:
                        return true;
                    default:
                        break;
                }
            }

            return false;
        }

        private void FindUniqueId(Item item)
        {
            // A unique id already stored on the item takes precedence over the derived ones below.
            object uniqueIdObject = EwsDataService.GetExtendedProperty(item, PropertySets.PSETID_BRAMETRA, ItemProperty.PidLidBrametraUniqueId);

            string uniqueId = (string)uniqueIdObject;
            if (String.IsNullOrEmpty(uniqueId))
            {
                if (item.Id == null)
                {
                    // In the Conflicts folder, the item always has a null EWS ID
                    // use the search key as the unique identifier.
                    byte[] searchKey = this.SearchKey;
                    byte[] changeKey = this.ChangeKey;
                    if (searchKey != null && changeKey != null)
                    {
                        // Search key may be an empty 16-byte array, in which case its fine for it to be re-generated.
                        uniqueId = System.Convert.ToBase64String(searchKey) + System.Convert.ToBase64String(changeKey);
                    }
                }
                else
                {
                    // Occurrences appear to sometimes share the same unique id with the master item, which is
                    // the behavior we want.
                    uniqueId = item.Id.UniqueId + LastModifiedTime.Value.ToString("s");
                }
            }

            // Override unique id with value stored on local system
            if (!String.IsNullOrEmpty(uniqueId))
            {
                PropertyBag[BrametraItemSchema.UniqueId] = new BrametraUniqueId(uniqueId);
            }
        }

        private void ParseMessageBody(Item item)
        {
            // Fills the body from the raw MAPI body properties that SkipParsingProperty kept out
            // of the bag.
            foreach (ExtendedProperty extProp in item.ExtendedProperties)
            {
                if (extProp.PropertyDefinition.Tag != null)
                {
                    switch ((MessageConstants)extProp.PropertyDefinition.Tag)
                    {
                        case MessageConstants.PR_BODY:
                            this.Body.PlainText = (string)extProp.Value;
                            break;
                        case MessageConstants.PR_RTF_COMPRESSED:
                            this.Body.RtfCompressed = (byte[])extProp.Value;
                            break;
                        case MessageConstants.PR_NATIVE_BODY:
                            this.Body.NativeBody = (int)extProp.Value;
                            break;
                        case MessageConstants.PR_INTERNET_CPID:
                            this.Body.InternetCodepage = (int)extProp.Value;
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        public override void CopyAllPropertiesTo(BrametraPropertyBag brametraPropertyBag)
        {
            // Deep-copies values: value types are assigned directly, reference types must be
            // ICloneable, so copies share no mutable state.
            foreach (KeyValuePair<BrametraPropertyDefinition, object> kv in PropertyBag.Properties)
            {
                // Filter out attachments, modified and deleted occurrence info since this is specific to the item they are on
                if (SkipCopyingProperty(kv.Key))
                {
                    continue;
                }

                // A null value is copied as it is, like a value type.
                if (kv.Value == null || kv.Value is ValueType)
                {
                    brametraPropertyBag[kv.Key] = kv.Value;
                }
                else if (kv.Value is ICloneable)
                {
                    brametraPropertyBag[kv.Key] = ((ICloneable)kv.Value).Clone();
                }
                else
                {
                    // Some objects are not ICloneable.
                    throw new NotImplementedException(kv.Value.GetType().ToString() + " is not ICloneable");
                }
            }
        }

        private bool SkipCopyingProperty(BrametraPropertyDefinition propertyDefinition)
        {
            if (ReferenceEquals(propertyDefinition, BrametraItemSchema.Attachments))
            {
                return true;
            }

            if (ReferenceEquals(propertyDefinition, BrametraAppointmentSchema.ModifiedOccurrences))
            {
                return true;
            }

            if (ReferenceEquals(propertyDefinition, BrametraAppointmentSchema.DeletedOccurrences))
            {
                return true;
            }

            return false;
        }

        public override void CopyAllPropertiesTo(BrametraItem item)
        {
            CopyAllPropertiesTo(item.PropertyBag);
        }

        public override void CopyAllPropertiesFrom(BrametraItem item)
        {
            item.CopyAllPropertiesTo(PropertyBag);
        }

        public override void CopyAllPropertiesFrom(BrametraPropertyBag brametraPropertyBag)
        {
            foreach (KeyValuePair<BrametraPropertyDefinition, object> kv in brametraPropertyBag.Properties)
            {
                PropertyBag[kv.Key] = kv.Value;
            }
        }

        public override void CopyAllAttachmentsTo(BrametraItem item)
        {
            // Only file and item attachments are copied; other attachment types are skipped
            // without notice.
            foreach (BrametraAttachment attachment in Attachments)
            {
                EwsFileAttachment fileAttachment = attachment as EwsFileAttachment;
                if (fileAttachment != null)
                {
                    BrametraFileAttachment newAttachment = new BrametraFileAttachment(item);
                    fileAttachment.CopyAllPropertiesTo(newAttachment);
                    item.Attachments.AddAttachment(newAttachment);

                    continue;
                }

                EwsItemAttachment itemAttachment = attachment as EwsItemAttachment;
                if (itemAttachment != null)
                {
                    BrametraItemAttachment newAttachment = new BrametraItemAttachment(item);
                    itemAttachment.CopyAllPropertiesTo(newAttachment);
                    item.Attachments.AddAttachment(newAttachment);
                }
            }
        }

        public override void CopyAllAttachmentsFrom(BrametraItem item)
        {
            item.CopyAllAttachmentsTo(this);
        }

        public override BrametraPropertyBag GetAllProperties()
        {
            // Returns the live bag, not a copy.
            return PropertyBag;
        }

        public override void Delete(BrametraDeleteMode deleteMode)
        {
            DataService.DeleteItem(this, deleteMode);
        }

        public override void Save(BrametraFolderId destFolderId)
        {
            DataService.SaveItem(this, destFolderId);
        }

        public override BrametraItem Move(BrametraFolderId destFolderId)
        {
            return DataService.MoveItem(this, destFolderId);
        }

        public override void LoadAttachments()
        {
            DataService.LoadAttachments(this.Attachments); 
        }
    }
}
