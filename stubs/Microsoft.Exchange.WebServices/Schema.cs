// Stand-in for the property definitions and schemas of the EWS Managed API.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Exchange.WebServices.Data
{
    public abstract class PropertyDefinitionBase
    {
        internal PropertyDefinitionBase()
        {
        }

        internal abstract string Key { get; }
    }

    /// <summary>
    /// A schema property. Each one is a singleton, identified by its uri (as in "item:Subject"),
    /// which is also the name it is stored under.
    /// </summary>
    public sealed class PropertyDefinition : PropertyDefinitionBase
    {
        private static readonly Dictionary<string, PropertyDefinition> byUri_ = new Dictionary<string, PropertyDefinition>();

        public string Name { get; private set; }

        public string Uri { get; private set; }

        public Type Type { get; private set; }

        internal override string Key { get { return Uri; } }

        internal PropertyDefinition(string uri, Type type)
        {
            Uri = uri;
            Name = uri.Substring(uri.IndexOf(':') + 1);
            Type = type;
            lock (byUri_)
            {
                byUri_[uri] = this;
            }
        }

        internal static PropertyDefinition FromUri(string uri)
        {
            RuntimeHelpersInit();
            PropertyDefinition result;
            lock (byUri_)
            {
                byUri_.TryGetValue(uri, out result);
            }
            return result;
        }

        /// <summary>
        /// Makes sure every schema has registered its properties.
        /// </summary>
        internal static void RuntimeHelpersInit()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(ServiceObjectSchema).TypeHandle);
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(FolderSchema).TypeHandle);
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(ItemSchema).TypeHandle);
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(EmailMessageSchema).TypeHandle);
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(AppointmentSchema).TypeHandle);
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(ContactSchema).TypeHandle);
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TaskSchema).TypeHandle);
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public sealed class ExtendedPropertyDefinition : PropertyDefinitionBase
    {
        private static readonly Dictionary<DefaultExtendedPropertySet, Guid> setGuids_ = new Dictionary<DefaultExtendedPropertySet, Guid>
        {
            { DefaultExtendedPropertySet.Meeting, new Guid("6ED8DA90-450B-101B-98DA-00AA003F1305") },
            { DefaultExtendedPropertySet.Appointment, new Guid("00062002-0000-0000-C000-000000000046") },
            { DefaultExtendedPropertySet.Common, new Guid("00062008-0000-0000-C000-000000000046") },
            { DefaultExtendedPropertySet.PublicStrings, new Guid("00020329-0000-0000-C000-000000000046") },
            { DefaultExtendedPropertySet.Address, new Guid("00062004-0000-0000-C000-000000000046") },
            { DefaultExtendedPropertySet.InternetHeaders, new Guid("00020386-0000-0000-C000-000000000046") },
            { DefaultExtendedPropertySet.CalendarAssistant, new Guid("11000E07-B51B-40D6-AF21-CAA85EDAB1D0") },
            { DefaultExtendedPropertySet.UnifiedMessaging, new Guid("4442858E-A9E3-4E80-B900-317A210CC15B") },
            { DefaultExtendedPropertySet.Task, new Guid("00062003-0000-0000-C000-000000000046") },
            { DefaultExtendedPropertySet.Sharing, new Guid("00062040-0000-0000-C000-000000000046") },
        };

        public int? Tag { get; private set; }

        public int? Id { get; private set; }

        public string Name { get; private set; }

        public Guid? PropertySetId { get; private set; }

        public DefaultExtendedPropertySet? PropertySet { get; private set; }

        public MapiPropertyType MapiType { get; private set; }

        public ExtendedPropertyDefinition(int tag, MapiPropertyType mapiType)
        {
            if (tag < 0 || tag > 0xFFFF)
            {
                throw new ArgumentOutOfRangeException("tag", "The extended property tag value must be in the range of 0 to 65,535.");
            }

            Tag = tag;
            MapiType = mapiType;
        }

        public ExtendedPropertyDefinition(Guid propertySetId, int id, MapiPropertyType mapiType)
        {
            PropertySetId = propertySetId;
            Id = id;
            MapiType = mapiType;
        }

        /// <summary>
        /// In this stub a null or empty name is accepted. The EWS Managed API throws for it.
        /// </summary>
        public ExtendedPropertyDefinition(Guid propertySetId, string name, MapiPropertyType mapiType)
        {
            PropertySetId = propertySetId;
            Name = name;
            MapiType = mapiType;
        }

        public ExtendedPropertyDefinition(DefaultExtendedPropertySet propertySet, int id, MapiPropertyType mapiType)
        {
            PropertySet = propertySet;
            Id = id;
            MapiType = mapiType;
        }

        /// <summary>
        /// In this stub a null or empty name is accepted. The EWS Managed API throws for it.
        /// </summary>
        public ExtendedPropertyDefinition(DefaultExtendedPropertySet propertySet, string name, MapiPropertyType mapiType)
        {
            PropertySet = propertySet;
            Name = name;
            MapiType = mapiType;
        }

        internal ExtendedPropertyDefinition(int? tag, Guid? propertySetId, DefaultExtendedPropertySet? propertySet, int? id, string name, MapiPropertyType mapiType)
        {
            Tag = tag;
            PropertySetId = propertySetId;
            PropertySet = propertySet;
            Id = id;
            Name = name;
            MapiType = mapiType;
        }

        /// <summary>
        /// The property set as a GUID, whichever way it was given.
        /// </summary>
        internal Guid? SetGuid
        {
            get
            {
                if (PropertySetId.HasValue)
                {
                    return PropertySetId;
                }

                if (PropertySet.HasValue)
                {
                    return setGuids_[PropertySet.Value];
                }

                return null;
            }
        }

        internal override string Key
        {
            get
            {
                if (Tag.HasValue)
                {
                    return string.Format("tag:0x{0:X4}:{1}", Tag.Value, MapiType);
                }

                return string.Format("set:{0}:{1}:{2}", SetGuid.HasValue ? SetGuid.Value.ToString("D").ToUpperInvariant() : "",
                    Id.HasValue ? "0x" + Id.Value.ToString("X4") : "name=" + Name, MapiType);
            }
        }

        public override bool Equals(object obj)
        {
            ExtendedPropertyDefinition other = obj as ExtendedPropertyDefinition;
            return other != null && other.Key == Key;
        }

        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }

        public override string ToString()
        {
            if (Tag.HasValue)
            {
                return string.Format("Tag: 0x{0:X4}, MapiType: {1}", Tag.Value, MapiType);
            }

            return string.Format("PropertySet: {0}, {1}, MapiType: {2}",
                PropertySet.HasValue ? PropertySet.Value.ToString() : (PropertySetId.HasValue ? PropertySetId.Value.ToString() : ""),
                Id.HasValue ? string.Format("Id: 0x{0:X4}", Id.Value) : "Name: " + Name, MapiType);
        }
    }

    public class ServiceObjectSchema
    {
        public static readonly PropertyDefinition ExtendedProperties = new PropertyDefinition("item:ExtendedProperty", typeof(ExtendedPropertyCollection));

        internal ServiceObjectSchema()
        {
        }
    }

    public class FolderSchema : ServiceObjectSchema
    {
        public static readonly PropertyDefinition Id = new PropertyDefinition("folder:FolderId", typeof(FolderId));
        public static readonly PropertyDefinition ParentFolderId = new PropertyDefinition("folder:ParentFolderId", typeof(FolderId));
        public static readonly PropertyDefinition DisplayName = new PropertyDefinition("folder:DisplayName", typeof(string));
        public static readonly PropertyDefinition FolderClass = new PropertyDefinition("folder:FolderClass", typeof(string));
        public static readonly PropertyDefinition ChildFolderCount = new PropertyDefinition("folder:ChildFolderCount", typeof(int));
        public static readonly PropertyDefinition TotalCount = new PropertyDefinition("folder:TotalCount", typeof(int));
        public static readonly PropertyDefinition UnreadCount = new PropertyDefinition("folder:UnreadCount", typeof(int));
        public static readonly PropertyDefinition WellKnownFolderName = new PropertyDefinition("folder:DistinguishedFolderId", typeof(WellKnownFolderName));

        internal FolderSchema()
        {
        }
    }

    public class ItemSchema : ServiceObjectSchema
    {
        public static readonly PropertyDefinition Id = new PropertyDefinition("item:ItemId", typeof(ItemId));
        public static readonly PropertyDefinition ParentFolderId = new PropertyDefinition("item:ParentFolderId", typeof(FolderId));
        public static readonly PropertyDefinition ItemClass = new PropertyDefinition("item:ItemClass", typeof(string));
        public static readonly PropertyDefinition Subject = new PropertyDefinition("item:Subject", typeof(string));
        public static readonly PropertyDefinition Sensitivity = new PropertyDefinition("item:Sensitivity", typeof(Sensitivity));
        public static readonly PropertyDefinition Body = new PropertyDefinition("item:Body", typeof(MessageBody));
        public static readonly PropertyDefinition Attachments = new PropertyDefinition("item:Attachments", typeof(AttachmentCollection));
        public static readonly PropertyDefinition DateTimeReceived = new PropertyDefinition("item:DateTimeReceived", typeof(DateTime));
        public static readonly PropertyDefinition Size = new PropertyDefinition("item:Size", typeof(int));
        public static readonly PropertyDefinition Categories = new PropertyDefinition("item:Categories", typeof(StringList));
        public static readonly PropertyDefinition Importance = new PropertyDefinition("item:Importance", typeof(Importance));
        public static readonly PropertyDefinition InReplyTo = new PropertyDefinition("item:InReplyTo", typeof(string));
        public static readonly PropertyDefinition DateTimeSent = new PropertyDefinition("item:DateTimeSent", typeof(DateTime));
        public static readonly PropertyDefinition DateTimeCreated = new PropertyDefinition("item:DateTimeCreated", typeof(DateTime));
        public static readonly PropertyDefinition ReminderDueBy = new PropertyDefinition("item:ReminderDueBy", typeof(DateTime));
        public static readonly PropertyDefinition IsReminderSet = new PropertyDefinition("item:ReminderIsSet", typeof(bool));
        public static readonly PropertyDefinition ReminderMinutesBeforeStart = new PropertyDefinition("item:ReminderMinutesBeforeStart", typeof(int));
        public static readonly PropertyDefinition DisplayCc = new PropertyDefinition("item:DisplayCc", typeof(string));
        public static readonly PropertyDefinition DisplayTo = new PropertyDefinition("item:DisplayTo", typeof(string));
        public static readonly PropertyDefinition Culture = new PropertyDefinition("item:Culture", typeof(string));
        public static readonly PropertyDefinition LastModifiedName = new PropertyDefinition("item:LastModifiedName", typeof(string));
        public static readonly PropertyDefinition LastModifiedTime = new PropertyDefinition("item:LastModifiedTime", typeof(DateTime));

        internal ItemSchema()
        {
        }
    }

    public class EmailMessageSchema : ItemSchema
    {
        public static readonly PropertyDefinition ToRecipients = new PropertyDefinition("message:ToRecipients", typeof(EmailAddressCollection));
        public static readonly PropertyDefinition CcRecipients = new PropertyDefinition("message:CcRecipients", typeof(EmailAddressCollection));
        public static readonly PropertyDefinition BccRecipients = new PropertyDefinition("message:BccRecipients", typeof(EmailAddressCollection));
        public static readonly PropertyDefinition From = new PropertyDefinition("message:From", typeof(EmailAddress));
        public static readonly PropertyDefinition Sender = new PropertyDefinition("message:Sender", typeof(EmailAddress));
        public static readonly PropertyDefinition InternetMessageId = new PropertyDefinition("message:InternetMessageId", typeof(string));
        public static readonly PropertyDefinition References = new PropertyDefinition("message:References", typeof(string));
        public static readonly PropertyDefinition IsRead = new PropertyDefinition("message:IsRead", typeof(bool));

        internal EmailMessageSchema()
        {
        }
    }

    public class AppointmentSchema : ItemSchema
    {
        public static readonly PropertyDefinition Start = new PropertyDefinition("calendar:Start", typeof(DateTime));
        public static readonly PropertyDefinition End = new PropertyDefinition("calendar:End", typeof(DateTime));
        public static readonly PropertyDefinition AppointmentType = new PropertyDefinition("calendar:CalendarItemType", typeof(AppointmentType));
        public static readonly PropertyDefinition AdjacentMeetingCount = new PropertyDefinition("calendar:AdjacentMeetingCount", typeof(int));
        public static readonly PropertyDefinition ConflictingMeetingCount = new PropertyDefinition("calendar:ConflictingMeetingCount", typeof(int));
        public static readonly PropertyDefinition AllowNewTimeProposal = new PropertyDefinition("calendar:AllowNewTimeProposal", typeof(bool));
        public static readonly PropertyDefinition AppointmentSequenceNumber = new PropertyDefinition("calendar:AppointmentSequenceNumber", typeof(int));
        public static readonly PropertyDefinition ConferenceType = new PropertyDefinition("calendar:ConferenceType", typeof(int));
        public static readonly PropertyDefinition DeletedOccurrences = new PropertyDefinition("calendar:DeletedOccurrences", typeof(DeletedOccurrenceInfoCollection));
        public static readonly PropertyDefinition ModifiedOccurrences = new PropertyDefinition("calendar:ModifiedOccurrences", typeof(OccurrenceInfoCollection));
        public static readonly PropertyDefinition Duration = new PropertyDefinition("calendar:Duration", typeof(TimeSpan));
        public static readonly PropertyDefinition IsOnlineMeeting = new PropertyDefinition("calendar:IsOnlineMeeting", typeof(bool));
        public static readonly PropertyDefinition IsResponseRequested = new PropertyDefinition("calendar:IsResponseRequested", typeof(bool));
        public static readonly PropertyDefinition MeetingWorkspaceUrl = new PropertyDefinition("calendar:MeetingWorkspaceUrl", typeof(string));
        public static readonly PropertyDefinition NetShowUrl = new PropertyDefinition("calendar:NetShowUrl", typeof(string));

        internal AppointmentSchema()
        {
        }
    }

    public class ContactSchema : ItemSchema
    {
        public static new readonly PropertyDefinition DisplayName = new PropertyDefinition("contacts:DisplayName", typeof(string));
        public static readonly PropertyDefinition AssistantName = new PropertyDefinition("contacts:AssistantName", typeof(string));
        public static readonly PropertyDefinition Birthday = new PropertyDefinition("contacts:Birthday", typeof(DateTime));
        public static readonly PropertyDefinition BusinessHomePage = new PropertyDefinition("contacts:BusinessHomePage", typeof(string));
        public static readonly PropertyDefinition Children = new PropertyDefinition("contacts:Children", typeof(StringList));
        public static readonly PropertyDefinition Companies = new PropertyDefinition("contacts:Companies", typeof(StringList));
        public static readonly PropertyDefinition CompanyName = new PropertyDefinition("contacts:CompanyName", typeof(string));
        public static readonly PropertyDefinition Department = new PropertyDefinition("contacts:Department", typeof(string));
        public static readonly PropertyDefinition Generation = new PropertyDefinition("contacts:Generation", typeof(string));
        public static readonly PropertyDefinition GivenName = new PropertyDefinition("contacts:GivenName", typeof(string));
        public static readonly PropertyDefinition Initials = new PropertyDefinition("contacts:Initials", typeof(string));
        public static readonly PropertyDefinition JobTitle = new PropertyDefinition("contacts:JobTitle", typeof(string));
        public static readonly PropertyDefinition Manager = new PropertyDefinition("contacts:Manager", typeof(string));
        public static readonly PropertyDefinition MiddleName = new PropertyDefinition("contacts:MiddleName", typeof(string));
        public static readonly PropertyDefinition Mileage = new PropertyDefinition("contacts:Mileage", typeof(string));
        public static readonly PropertyDefinition NickName = new PropertyDefinition("contacts:Nickname", typeof(string));
        public static readonly PropertyDefinition OfficeLocation = new PropertyDefinition("contacts:OfficeLocation", typeof(string));
        public static readonly PropertyDefinition PostalAddressIndex = new PropertyDefinition("contacts:PostalAddressIndex", typeof(PhysicalAddressIndex));
        public static readonly PropertyDefinition Profession = new PropertyDefinition("contacts:Profession", typeof(string));
        public static readonly PropertyDefinition SpouseName = new PropertyDefinition("contacts:SpouseName", typeof(string));
        public static readonly PropertyDefinition Surname = new PropertyDefinition("contacts:Surname", typeof(string));
        public static readonly PropertyDefinition WeddingAnniversary = new PropertyDefinition("contacts:WeddingAnniversary", typeof(DateTime));

        internal ContactSchema()
        {
        }
    }

    public class TaskSchema : ItemSchema
    {
        public static readonly PropertyDefinition ActualWork = new PropertyDefinition("task:ActualWork", typeof(int));
        public static readonly PropertyDefinition BillingInformation = new PropertyDefinition("task:BillingInformation", typeof(string));
        public static readonly PropertyDefinition ChangeCount = new PropertyDefinition("task:ChangeCount", typeof(int));
        public static readonly PropertyDefinition Companies = new PropertyDefinition("task:Companies", typeof(StringList));
        public static readonly PropertyDefinition IsRecurring = new PropertyDefinition("task:IsRecurring", typeof(bool));
        public static readonly PropertyDefinition Mileage = new PropertyDefinition("task:Mileage", typeof(string));
        public static readonly PropertyDefinition Owner = new PropertyDefinition("task:Owner", typeof(string));
        public static readonly PropertyDefinition TotalWork = new PropertyDefinition("task:TotalWork", typeof(int));
        public static readonly PropertyDefinition Status = new PropertyDefinition("task:Status", typeof(TaskStatus));
        public static readonly PropertyDefinition Mode = new PropertyDefinition("task:TaskMode", typeof(TaskMode));

        internal TaskSchema()
        {
        }
    }
}
