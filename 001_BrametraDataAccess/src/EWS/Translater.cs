using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.EWS
{
    internal static partial class Translater
    {
        private static Guid PSETID_Common = new Guid("00062008-0000-0000-C000-000000000046");
        private static Guid PSETID_Appointment = new Guid("00062002-0000-0000-C000-000000000046");
        private static Guid PSETID_Meeting = new Guid("6ED8DA90-450B-101B-98DA-00AA003F1305");
        private static Guid PSETID_Address = new Guid("00062004-0000-0000-C000-000000000046");
        private static Guid PSETID_Note = new Guid("0006200E-0000-0000-C000-000000000046");
        private static Guid PSETID_Task = new Guid("00062003-0000-0000-C000-000000000046");
        private static Guid PSETID_Log = new Guid("0006200A-0000-0000-C000-000000000046");

        /// <summary>
        /// Property set of the application's own named properties.
        /// TranslateExtendedPropertyDefinition recognises ids in this set only if they match the id
        /// registered for UniqueId below.
        /// </summary>
        private static Guid PSETID_BRAMETRA = new Guid("AAEE6810-EC59-48F0-824D-BCCAA610BBDB");

        /// <summary>
        /// Forward map from the application's property definitions to EWS definitions. Assigning
        /// the same key twice silently keeps the last value. Keys that are absent make
        /// TranslatePropertyDefinition return null.
        /// </summary>
        private static Dictionary<BrametraPropertyDefinition, PropertyDefinitionBase> epdToPdb_ = new Dictionary<BrametraPropertyDefinition, PropertyDefinitionBase>();
        /// <summary>
        /// Reverse map, built from epdToPdb_ at the end of the static constructor. Lookups depend
        /// on the equality that the EWS definition types provide, so a definition built elsewhere
        /// matches only if it compares equal to the one stored here.
        /// </summary>
        private static Dictionary<PropertyDefinitionBase, BrametraPropertyDefinition> pdbToEpd_ = new Dictionary<PropertyDefinitionBase, BrametraPropertyDefinition>();

        /// <summary>
        /// Runs once, before the first use of Translater. An exception thrown here, for example
        /// from a Tag() call, leaves the whole class unusable for the rest of the process. Both
        /// maps are written only here, so later concurrent reads do not race with writes.
        /// </summary>
        static Translater()
        {
            // Folder Properties
            epdToPdb_[BrametraFolderSchema.DisplayName] = FolderSchema.DisplayName;
            epdToPdb_[BrametraFolderSchema.TotalCount] = FolderSchema.TotalCount;
            // HasSubfolders is backed by the child folder count. Consumers receive a number, not a
            // bool, and have to compare it with zero.
            epdToPdb_[BrametraFolderSchema.HasSubfolders] = FolderSchema.ChildFolderCount;
            epdToPdb_[BrametraFolderSchema.UnreadCount] = FolderSchema.UnreadCount;
            epdToPdb_[BrametraFolderSchema.FolderClass] = FolderSchema.FolderClass;
            epdToPdb_[BrametraFolderSchema.WellKnownFolderName] = FolderSchema.WellKnownFolderName;

            // BrametraItem Properties
            epdToPdb_[BrametraItemSchema.UniqueId] = new ExtendedPropertyDefinition(PSETID_BRAMETRA, ItemProperty.PidLidBrametraUniqueId.Tag(), MapiPropertyType.String);
            epdToPdb_[BrametraItemSchema.Body] = ItemSchema.Body;
            epdToPdb_[BrametraItemSchema.ItemClass] = ItemSchema.ItemClass;
            epdToPdb_[BrametraItemSchema.ItemFlags] = new ExtendedPropertyDefinition(ItemProperty.PidTagMessageFlags.Tag(), MapiPropertyType.Integer);
            epdToPdb_[BrametraItemSchema.Subject] = ItemSchema.Subject;
            epdToPdb_[BrametraItemSchema.Sensitivity] = ItemSchema.Sensitivity;
            epdToPdb_[BrametraItemSchema.Attachments] = ItemSchema.Attachments;
            epdToPdb_[BrametraItemSchema.DateTimeReceived] = ItemSchema.DateTimeReceived;
            epdToPdb_[BrametraItemSchema.Size] = ItemSchema.Size;
            epdToPdb_[BrametraItemSchema.Categories] = ItemSchema.Categories;
            epdToPdb_[BrametraItemSchema.Importance] = ItemSchema.Importance;
            epdToPdb_[BrametraItemSchema.InReplyTo] = ItemSchema.InReplyTo;
            epdToPdb_[BrametraItemSchema.TransportMessageHeaders] = new ExtendedPropertyDefinition(ItemProperty.PidTagTransportMessageHeaders.Tag(), MapiPropertyType.String);
            epdToPdb_[BrametraItemSchema.DateTimeSent] = ItemSchema.DateTimeSent;
            epdToPdb_[BrametraItemSchema.DateTimeCreated] = ItemSchema.DateTimeCreated;
            epdToPdb_[BrametraItemSchema.ReminderDueBy] = ItemSchema.ReminderDueBy;
            epdToPdb_[BrametraItemSchema.IsReminderSet] = ItemSchema.IsReminderSet;
            epdToPdb_[BrametraItemSchema.ReminderMinutesBeforeStart] = ItemSchema.ReminderMinutesBeforeStart;
            epdToPdb_[BrametraItemSchema.DisplayBcc] = new ExtendedPropertyDefinition(0x0E02, MapiPropertyType.String); // PR_DISPLAY_BCC 
            epdToPdb_[BrametraItemSchema.DisplayCc] = ItemSchema.DisplayCc;
            epdToPdb_[BrametraItemSchema.DisplayTo] = ItemSchema.DisplayTo;
            epdToPdb_[BrametraItemSchema.Culture] = ItemSchema.Culture;
            epdToPdb_[BrametraItemSchema.LastModifiedName] = ItemSchema.LastModifiedName;
            epdToPdb_[BrametraItemSchema.LastModifiedTime] = ItemSchema.LastModifiedTime;
            epdToPdb_[BrametraItemSchema.FlagStatus] = new ExtendedPropertyDefinition(
                0x1090, MapiPropertyType.Integer);
            epdToPdb_[BrametraItemSchema.ToDoItemFlags] = new ExtendedPropertyDefinition(
                0x0E2B, MapiPropertyType.Integer);
            epdToPdb_[BrametraItemSchema.FlagCompleteTime] = new ExtendedPropertyDefinition(
                0x1091, MapiPropertyType.SystemTime);
            epdToPdb_[BrametraItemSchema.FollowupIcon] = new ExtendedPropertyDefinition(
                0x1095, MapiPropertyType.Integer);
            epdToPdb_[BrametraItemSchema.IconIndex] = new ExtendedPropertyDefinition(
                0x1080, MapiPropertyType.Integer);
            epdToPdb_[BrametraItemSchema.SearchKey] = new ExtendedPropertyDefinition(
                0x300B, MapiPropertyType.Binary);
            epdToPdb_[BrametraItemSchema.ChangeKey] = new ExtendedPropertyDefinition(
                0x65E2, MapiPropertyType.Binary);
            epdToPdb_[BrametraItemSchema.TaskComplete] = new ExtendedPropertyDefinition(PSETID_Task,
                0x811C, MapiPropertyType.Boolean);
            epdToPdb_[BrametraItemSchema.TaskStatus] = new ExtendedPropertyDefinition(PSETID_Task,
                0x8101, MapiPropertyType.Integer);
            epdToPdb_[BrametraItemSchema.PercentComplete] = new ExtendedPropertyDefinition(PSETID_Task,
                0x8102, MapiPropertyType.Double);
            epdToPdb_[BrametraItemSchema.TaskStartDate] = new ExtendedPropertyDefinition(PSETID_Task,
                0x8104, MapiPropertyType.SystemTime);
            epdToPdb_[BrametraItemSchema.TaskDueDate] = new ExtendedPropertyDefinition(PSETID_Task,
                0x8105, MapiPropertyType.SystemTime);
            epdToPdb_[BrametraItemSchema.TaskDateCompleted] = new ExtendedPropertyDefinition(PSETID_Task,
                0x810F, MapiPropertyType.SystemTime);
            epdToPdb_[BrametraItemSchema.FlagRequest] = new ExtendedPropertyDefinition(PSETID_Common,
                0x8530, MapiPropertyType.String);
            epdToPdb_[BrametraItemSchema.ToDoTitle] = new ExtendedPropertyDefinition(PSETID_Common,
                0x85A4, MapiPropertyType.String);
            epdToPdb_[BrametraItemSchema.ToDoOrdinalDate] = new ExtendedPropertyDefinition(PSETID_Common,
                0x85A0, MapiPropertyType.SystemTime);
            epdToPdb_[BrametraItemSchema.ToDoSubOrdinal] = new ExtendedPropertyDefinition(PSETID_Common,
                0x85A1, MapiPropertyType.String);
            epdToPdb_[BrametraItemSchema.CommonStart] = new ExtendedPropertyDefinition(PSETID_Common,
                0x8516, MapiPropertyType.SystemTime);
            epdToPdb_[BrametraItemSchema.CommonEnd] = new ExtendedPropertyDefinition(PSETID_Common,
                0x8517, MapiPropertyType.SystemTime);

            // BrametraEmailMessage Properties
            epdToPdb_[BrametraEmailMessageSchema.From] = EmailMessageSchema.From;
            epdToPdb_[BrametraEmailMessageSchema.Sender] = EmailMessageSchema.Sender;
            epdToPdb_[BrametraEmailMessageSchema.ToRecipients] = EmailMessageSchema.ToRecipients;
            epdToPdb_[BrametraEmailMessageSchema.CcRecipients] = EmailMessageSchema.CcRecipients;
            epdToPdb_[BrametraEmailMessageSchema.BccRecipients] = EmailMessageSchema.BccRecipients;
            epdToPdb_[BrametraEmailMessageSchema.ConversationIndex] = new ExtendedPropertyDefinition(
                ItemProperty.PidTagConversationIndex.Tag(), MapiPropertyType.Binary);
            epdToPdb_[BrametraEmailMessageSchema.ConversationTopic] = new ExtendedPropertyDefinition(
                ItemProperty.PidTagConversationTopic.Tag(), MapiPropertyType.String);
            epdToPdb_[BrametraEmailMessageSchema.InternetMessageId] = EmailMessageSchema.InternetMessageId;
            epdToPdb_[BrametraEmailMessageSchema.References] = EmailMessageSchema.References;

            // Contact Properties
            epdToPdb_[BrametraContactSchema.AssistantName] = ContactSchema.AssistantName;
            epdToPdb_[BrametraContactSchema.AssistantPhone] = new ExtendedPropertyDefinition(ItemProperty.PidTagAssistantTelephoneNumber.Tag(), MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.Birthday] = ContactSchema.Birthday;
            epdToPdb_[BrametraContactSchema.BusinessAddress] = new ExtendedPropertyDefinition(PSETID_Address, 0x801B, MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.BusinessAddressStreet] = new ExtendedPropertyDefinition(PSETID_Address, 0x8045,
                MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.BusinessAddressCity] = new ExtendedPropertyDefinition(PSETID_Address, 0x8046, MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.BusinessAddressState] = new ExtendedPropertyDefinition(PSETID_Address, 0x8047, MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.BusinessAddressCountryOrRegion] = new ExtendedPropertyDefinition(PSETID_Address, 0x8049, MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.BusinessAddressPostalCode] = new ExtendedPropertyDefinition(PSETID_Address, 0x8048, MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.BusinessFax] = new ExtendedPropertyDefinition(ItemProperty.PidTagBusinessFaxNumber.Tag(), MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.BusinessHomePage] = ContactSchema.BusinessHomePage;
            epdToPdb_[BrametraContactSchema.BusinessPhone] = new ExtendedPropertyDefinition(ItemProperty.PidTagBusinessTelephoneNumber.Tag(), MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.BusinessPhone2] = new ExtendedPropertyDefinition(ItemProperty.PidTagBusiness2TelephoneNumber.Tag(), MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.Callback] = new ExtendedPropertyDefinition(ItemProperty.PidTagCallbackTelephoneNumber.Tag(), MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.CarPhone] = new ExtendedPropertyDefinition(ItemProperty.PidTagCarTelephoneNumber.Tag(), MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.Children] = ContactSchema.Children;
            epdToPdb_[BrametraContactSchema.Companies] = ContactSchema.Companies;
            epdToPdb_[BrametraContactSchema.CompanyMainPhone] = new ExtendedPropertyDefinition(ItemProperty.PidTagCompanyMainTelephoneNumber.Tag(), MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.CompanyName] = ContactSchema.CompanyName;
            epdToPdb_[BrametraContactSchema.Department] = ContactSchema.Department;
            epdToPdb_[BrametraContactSchema.DisplayNamePrefix] = new ExtendedPropertyDefinition(ItemProperty.PidTagDisplayNamePrefix.Tag(), MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.DisplayName] = ContactSchema.DisplayName;
            epdToPdb_[BrametraContactSchema.Email1DisplayName] = new ExtendedPropertyDefinition(PSETID_Address, 0x8080, MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.Email1AddressType] = new ExtendedPropertyDefinition(PSETID_Address, 0x8082, MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.Email1EmailAddress] = new ExtendedPropertyDefinition(PSETID_Address, 0x8083, MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.Email1OriginalDisplayName] = new ExtendedPropertyDefinition(PSETID_Address, 0x8084, MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.Email1OriginalEntryId] = new ExtendedPropertyDefinition(PSETID_Address, 0x8085, MapiPropertyType.Binary);
            epdToPdb_[BrametraContactSchema.Email2DisplayName] = new ExtendedPropertyDefinition(PSETID_Address, 0x8090, MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.Email2AddressType] = new ExtendedPropertyDefinition(PSETID_Address, 0x8092, MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.Email2EmailAddress] = new ExtendedPropertyDefinition(PSETID_Address, 0x8093, MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.Email2OriginalDisplayName] = new ExtendedPropertyDefinition(PSETID_Address, 0x8094, MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.Email2OriginalEntryId] = new ExtendedPropertyDefinition(PSETID_Address, 0x8095, MapiPropertyType.Binary);
            epdToPdb_[BrametraContactSchema.Email3DisplayName] = new ExtendedPropertyDefinition(PSETID_Address, 0x80A0, MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.Email3AddressType] = new ExtendedPropertyDefinition(PSETID_Address, 0x80A2, MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.Email3EmailAddress] = new ExtendedPropertyDefinition(PSETID_Address, 0x80A3, MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.Email3OriginalDisplayName] = new ExtendedPropertyDefinition(PSETID_Address, 0x80A4, MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.Email3OriginalEntryId] = new ExtendedPropertyDefinition(PSETID_Address, 0x80A5, MapiPropertyType.Binary);
            // File-as properties use ids taken from ItemProperty. The reverse lookup matches them
            // by the hex values listed in the address-set switch.
            epdToPdb_[BrametraContactSchema.FileUnder] = new ExtendedPropertyDefinition(PSETID_Address, ItemProperty.PidLidFileUnder.Tag(), MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.FileUnderId] = new ExtendedPropertyDefinition(PSETID_Address, ItemProperty.PidLidFileUnderId.Tag(), MapiPropertyType.Integer);
            epdToPdb_[BrametraContactSchema.Generation] = ContactSchema.Generation;
            epdToPdb_[BrametraContactSchema.GivenName] = ContactSchema.GivenName;
            epdToPdb_[BrametraContactSchema.HasPicture] = new ExtendedPropertyDefinition(PSETID_Address, 0x8015, MapiPropertyType.Boolean);
            epdToPdb_[BrametraContactSchema.HomeAddress] = new ExtendedPropertyDefinition(PSETID_Address, 0x801a, MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.HomeAddressStreet] = new ExtendedPropertyDefinition(ItemProperty.PidTagHomeAddressStreet.Tag(), MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.HomeAddressCity] = new ExtendedPropertyDefinition(ItemProperty.PidTagHomeAddressCity.Tag(), MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.HomeAddressState] = new ExtendedPropertyDefinition(ItemProperty.PidTagHomeAddressStateOrProvince.Tag(), MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.HomeAddressCountryOrRegion] = new ExtendedPropertyDefinition(ItemProperty.PidTagHomeAddressCountry.Tag(), MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.HomeAddressPostalCode] = new ExtendedPropertyDefinition(ItemProperty.PidTagHomeAddressPostalCode.Tag(), MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.HomeFax] = new ExtendedPropertyDefinition(ItemProperty.PidTagHomeFaxNumber.Tag(), MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.HomePhone] = new ExtendedPropertyDefinition(ItemProperty.PidTagHomeTelephoneNumber.Tag(), MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.HomePhone2] = new ExtendedPropertyDefinition(ItemProperty.PidTagHome2TelephoneNumber.Tag(), MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.InstantMessagingAddress] = new ExtendedPropertyDefinition(PSETID_Address, ItemProperty.PidLidInstantMessagingAddress.Tag(), MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.Initials] = ContactSchema.Initials;
            epdToPdb_[BrametraContactSchema.Isdn] = new ExtendedPropertyDefinition(ItemProperty.PidTagIsdnNumber.Tag(), MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.JobTitle] = ContactSchema.JobTitle;
            epdToPdb_[BrametraContactSchema.Manager] = ContactSchema.Manager;
            epdToPdb_[BrametraContactSchema.MiddleName] = ContactSchema.MiddleName;
            epdToPdb_[BrametraContactSchema.Mileage] = ContactSchema.Mileage;
            epdToPdb_[BrametraContactSchema.MobilePhone] = new ExtendedPropertyDefinition(ItemProperty.PidTagMobileTelephoneNumber.Tag(), MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.NickName] = ContactSchema.NickName;
            epdToPdb_[BrametraContactSchema.OfficeLocation] = ContactSchema.OfficeLocation;
            epdToPdb_[BrametraContactSchema.OtherAddress] = new ExtendedPropertyDefinition(PSETID_Address, 0x801c, MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.OtherAddressStreet] = new ExtendedPropertyDefinition(ItemProperty.PidTagOtherAddressStreet.Tag(), MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.OtherAddressCity] = new ExtendedPropertyDefinition(ItemProperty.PidTagOtherAddressCity.Tag(), MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.OtherAddressState] = new ExtendedPropertyDefinition(ItemProperty.PidTagOtherAddressStateOrProvince.Tag(), MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.OtherAddressCountryOrRegion] = new ExtendedPropertyDefinition(ItemProperty.PidTagOtherAddressCountry.Tag(), MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.OtherAddressPostalCode] = new ExtendedPropertyDefinition(ItemProperty.PidTagOtherAddressPostalCode.Tag(), MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.PrimaryFax] = new ExtendedPropertyDefinition(ItemProperty.PidTagPrimaryFaxNumber.Tag(), MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.OtherTelephone] = new ExtendedPropertyDefinition(ItemProperty.PidTagOtherTelephoneNumber.Tag(), MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.Pager] = new ExtendedPropertyDefinition(ItemProperty.PidTagPagerTelephoneNumber.Tag(), MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.PostalAddressIndex] = ContactSchema.PostalAddressIndex;
            epdToPdb_[BrametraContactSchema.PrimaryPhone] = new ExtendedPropertyDefinition(ItemProperty.PidTagPrimaryTelephoneNumber.Tag(), MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.Profession] = ContactSchema.Profession;
            epdToPdb_[BrametraContactSchema.RadioPhone] = new ExtendedPropertyDefinition(ItemProperty.PidTagRadioTelephoneNumber.Tag(), MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.SpouseName] = ContactSchema.SpouseName;
            epdToPdb_[BrametraContactSchema.Surname] = ContactSchema.Surname;
            epdToPdb_[BrametraContactSchema.Telex] = new ExtendedPropertyDefinition(ItemProperty.PidTagTelexNumber.Tag(), MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.TtyTddPhone] = new ExtendedPropertyDefinition(ItemProperty.PidTagTelecommunicationsDeviceForDeafTelephoneNumber.Tag(), MapiPropertyType.String);
            epdToPdb_[BrametraContactSchema.WeddingAnniversary] = ContactSchema.WeddingAnniversary;
            epdToPdb_[BrametraContactSchema.BusinessCardDisplayDefinition] = new ExtendedPropertyDefinition(PSETID_Address, 0x8040, MapiPropertyType.Binary);
            epdToPdb_[BrametraContactSchema.FreeBusyLocation] = new ExtendedPropertyDefinition(PSETID_Address, 0x80d8, MapiPropertyType.String);

            // BrametraAppointment Properties
            epdToPdb_[BrametraAppointmentSchema.AppointmentType] = AppointmentSchema.AppointmentType;
            // Start and End are read through the appointment named properties rather than the
            // strongly typed AppointmentSchema fields. Their values therefore arrive as raw MAPI
            // times and pass through the UTC conversion.
            epdToPdb_[BrametraAppointmentSchema.Start] = new ExtendedPropertyDefinition(PSETID_Appointment,
                ItemProperty.PidLidAppointmentStartWhole.Tag(), MapiPropertyType.SystemTime);
            epdToPdb_[BrametraAppointmentSchema.End] = new ExtendedPropertyDefinition(PSETID_Appointment,
                ItemProperty.PidLidAppointmentEndWhole.Tag(), MapiPropertyType.SystemTime);
            epdToPdb_[BrametraAppointmentSchema.IsAllDayEvent] = new ExtendedPropertyDefinition(PSETID_Appointment,
                ItemProperty.PidLidAppointmentSubType.Tag(), MapiPropertyType.Boolean);
            epdToPdb_[BrametraAppointmentSchema.BusyStatus] = new ExtendedPropertyDefinition(PSETID_Appointment,
                ItemProperty.PidLidBusyStatus.Tag(), MapiPropertyType.Integer);
            epdToPdb_[BrametraAppointmentSchema.Location] = new ExtendedPropertyDefinition(PSETID_Appointment,
                ItemProperty.PidLidLocation.Tag(), MapiPropertyType.String);
            epdToPdb_[BrametraAppointmentSchema.IsResponseRequested] = AppointmentSchema.IsResponseRequested;
            epdToPdb_[BrametraAppointmentSchema.Recurring] = new ExtendedPropertyDefinition(PSETID_Appointment,
                ItemProperty.PidLidRecurring.Tag(), MapiPropertyType.Boolean);
            // Stored in the meeting property set, unlike Recurring, which is in the appointment
            // property set. Both have to be kept if recurrence is read from either one.
            epdToPdb_[BrametraAppointmentSchema.IsRecurring] = new ExtendedPropertyDefinition(PSETID_Meeting,
                ItemProperty.PidLidIsRecurring.Tag(), MapiPropertyType.Boolean);
            epdToPdb_[BrametraAppointmentSchema.ConflictingMeetingCount] = AppointmentSchema.ConflictingMeetingCount;
            epdToPdb_[BrametraAppointmentSchema.AdjacentMeetingCount] = AppointmentSchema.AdjacentMeetingCount;
            epdToPdb_[BrametraAppointmentSchema.Duration] = AppointmentSchema.Duration;
            epdToPdb_[BrametraAppointmentSchema.TimeZoneDescription] = new ExtendedPropertyDefinition(PSETID_Appointment,
                ItemProperty.PidLidTimeZoneDescription.Tag(), MapiPropertyType.String);
            epdToPdb_[BrametraAppointmentSchema.AppointmentSequenceNumber] = AppointmentSchema.AppointmentSequenceNumber;
            epdToPdb_[BrametraAppointmentSchema.AppointmentStateFlags] = new ExtendedPropertyDefinition(PSETID_Appointment,
                ItemProperty.PidLidAppointmentStateFlags.Tag(), MapiPropertyType.Integer);
            epdToPdb_[BrametraAppointmentSchema.ConferenceType] = AppointmentSchema.ConferenceType;
            epdToPdb_[BrametraAppointmentSchema.AllowNewTimeProposal] = AppointmentSchema.AllowNewTimeProposal;
            epdToPdb_[BrametraAppointmentSchema.IsOnlineMeeting] = AppointmentSchema.IsOnlineMeeting;
            epdToPdb_[BrametraAppointmentSchema.MeetingWorkspaceUrl] = AppointmentSchema.MeetingWorkspaceUrl;
            epdToPdb_[BrametraAppointmentSchema.NetShowUrl] = AppointmentSchema.NetShowUrl;
            epdToPdb_[BrametraAppointmentSchema.StartTimeZone] = new ExtendedPropertyDefinition(PSETID_Appointment,
                ItemProperty.PidLidAppointmentTimeZoneDefinitionStartDisplay.Tag(), MapiPropertyType.Binary);
            epdToPdb_[BrametraAppointmentSchema.EndTimeZone] = new ExtendedPropertyDefinition(PSETID_Appointment,
                ItemProperty.PidLidAppointmentTimeZoneDefinitionEndDisplay.Tag(), MapiPropertyType.Binary);
            epdToPdb_[BrametraAppointmentSchema.ModifiedOccurrences] = AppointmentSchema.ModifiedOccurrences;
            epdToPdb_[BrametraAppointmentSchema.DeletedOccurrences] = AppointmentSchema.DeletedOccurrences;
            epdToPdb_[BrametraAppointmentSchema.RecurrencePattern] = new ExtendedPropertyDefinition(PSETID_Appointment,
                0x8232, MapiPropertyType.String);
            epdToPdb_[BrametraAppointmentSchema.RecurrenceType] = new ExtendedPropertyDefinition(PSETID_Appointment,
                0x8231, MapiPropertyType.Integer);

            // BrametraTask properties
            epdToPdb_[BrametraTaskSchema.ActualWork] = TaskSchema.ActualWork;
            epdToPdb_[BrametraTaskSchema.BillingInformation] = TaskSchema.BillingInformation;
            epdToPdb_[BrametraTaskSchema.ChangeCount] = TaskSchema.ChangeCount;
            epdToPdb_[BrametraTaskSchema.Companies] = TaskSchema.Companies;
            epdToPdb_[BrametraTaskSchema.TaskMode] = new ExtendedPropertyDefinition(PSETID_Task,
                ItemProperty.PidLidTaskMode.Tag(), MapiPropertyType.Integer);
            epdToPdb_[BrametraTaskSchema.IsRecurring] = TaskSchema.IsRecurring;
            epdToPdb_[BrametraTaskSchema.IsTeamTask] = new ExtendedPropertyDefinition(PSETID_Task,
                ItemProperty.PidLidTeamTask.Tag(), MapiPropertyType.Boolean);
            epdToPdb_[BrametraTaskSchema.Mileage] = TaskSchema.Mileage;
            epdToPdb_[BrametraTaskSchema.Owner] = TaskSchema.Owner;
            epdToPdb_[BrametraTaskSchema.TotalWork] = TaskSchema.TotalWork;

            // BrametraStickyNote Properties
            epdToPdb_[BrametraStickyNoteSchema.NoteColor] = new ExtendedPropertyDefinition(PSETID_Note,
                0x8B00, MapiPropertyType.Integer);
            epdToPdb_[BrametraStickyNoteSchema.NoteWidth] = new ExtendedPropertyDefinition(PSETID_Note,
                0x8B02, MapiPropertyType.Integer);
            epdToPdb_[BrametraStickyNoteSchema.NoteHeight] = new ExtendedPropertyDefinition(PSETID_Note,
                0x8B03, MapiPropertyType.Integer);
            epdToPdb_[BrametraStickyNoteSchema.NoteX] = new ExtendedPropertyDefinition(PSETID_Note,
                0x8B04, MapiPropertyType.Integer);
            epdToPdb_[BrametraStickyNoteSchema.NoteY] = new ExtendedPropertyDefinition(PSETID_Note,
                0x8B05, MapiPropertyType.Integer);

            // Activity Properties
            epdToPdb_[BrametraActivitySchema.LogType] = new ExtendedPropertyDefinition(PSETID_Log, ItemProperty.PidLidLogType.Tag(), MapiPropertyType.String);
            epdToPdb_[BrametraActivitySchema.LogTypeDesc] = new ExtendedPropertyDefinition(PSETID_Log, ItemProperty.PidLidLogTypeDesc.Tag(), MapiPropertyType.String);
            epdToPdb_[BrametraActivitySchema.LogStart] = new ExtendedPropertyDefinition(PSETID_Log, ItemProperty.PidLidLogStart.Tag(), MapiPropertyType.SystemTime);
            epdToPdb_[BrametraActivitySchema.LogEnd] = new ExtendedPropertyDefinition(PSETID_Log, ItemProperty.PidLidLogEnd.Tag(), MapiPropertyType.SystemTime);
            epdToPdb_[BrametraActivitySchema.LogDuration] = new ExtendedPropertyDefinition(PSETID_Log, ItemProperty.PidLidLogDuration.Tag(), MapiPropertyType.Integer);

            // BrametraMeetingMessage Properties
            epdToPdb_[BrametraMeetingMessageSchema.Where] = new ExtendedPropertyDefinition(PSETID_Meeting,
                0x0002, MapiPropertyType.String);

            // BrametraMeetingResponse Properties
            epdToPdb_[BrametraMeetingResponseSchema.ProposedStart] = new ExtendedPropertyDefinition(PSETID_Appointment,
                0x8250, MapiPropertyType.SystemTime);
            epdToPdb_[BrametraMeetingResponseSchema.ProposedEnd] = new ExtendedPropertyDefinition(PSETID_Appointment,
                0x8251, MapiPropertyType.SystemTime);

            // BrametraMeetingRequest Properties
            epdToPdb_[BrametraMeetingRequestSchema.MeetingType] = new ExtendedPropertyDefinition(PSETID_Meeting,
                ItemProperty.PidTagPriority.Tag(), MapiPropertyType.Integer);
            epdToPdb_[BrametraMeetingRequestSchema.IntendedBusyStatus] = new ExtendedPropertyDefinition(PSETID_Appointment,
                ItemProperty.PidLidIntendedBusyStatus.Tag(), MapiPropertyType.Integer);


            // The reverse map is filled only after every forward entry exists, so any entry added
            // above is picked up here. If two schema keys point at the same EWS definition, or at
            // definitions that compare equal, the later one in enumeration order wins, and reverse
            // lookups return only that key.
            foreach (var kpv in epdToPdb_)
            {
                pdbToEpd_[kpv.Value] = kpv.Key;
            }
        }

        /// <summary>
        /// Converts an application value into the form EWS expects for search filter values.
        /// Primitive types pass through unchanged, DateTime is converted to UTC, and application
        /// enums and types are mapped. A null argument matches none of the type tests and fails at
        /// the final GetType call. Any other type throws NotSupportedException.
        /// </summary>
        internal static object TranslateBrametraObject(object p)
        {
            if (p is string)
            {
                return p;
            }

            if (p is bool)
            {
                return p;
            }

            if (p is int)
            {
                return p;
            }

            // DateTime values are converted to UTC before comparison. A value whose Kind is
            // Unspecified is treated as local time by ToUniversalTime.
            if (p is DateTime)
            {
                return TranslateDateTime((DateTime)p);
            }

            if (p is TimeSpan)
            {
                return p;
            }

            if (p is double)
            {
                return p;
            }

            // Byte arrays pass through as the same array instance, unlike TranslateExchangeObject,
            // which wraps them.
            if (p is byte[])
            {
                return p;
            }

            if (p is BrametraEmailAddress)
            {
                return TranslateEmailAddress((BrametraEmailAddress)p);
            }

            if (p is BrametraSensitivity)
            {
                return TranslateSensitivity((BrametraSensitivity)p);
            }

            if (p is BrametraImportance)
            {
                return TranslateImportance((BrametraImportance)p);
            }

            if (p is BrametraStringList)
            {
                return TranslateStringList((BrametraStringList)p);
            }

            if (p is BrametraWellKnownFolderName)
            {
                return TranslateWellKnownFolderName((BrametraWellKnownFolderName)p);
            }

            if (p is BrametraPhysicalAddressIndex)
            {
                return TranslatePhysicalAddressIndex((BrametraPhysicalAddressIndex)p);
            }

            if (p is BrametraAppointmentType)
            {
                return TranslateAppointmentType((BrametraAppointmentType)p);
            }

            if (p is BrametraOccurrenceInfo)
            {
                return TranslateOccurrenceInfo((BrametraOccurrenceInfo)p);
            }

            if (p is BrametraTaskMode)
            {
                return TranslateTaskMode((BrametraTaskMode)p);
            }

            // A null p reaches this line and throws NullReferenceException here rather than
            // NotSupportedException.
            throw new NotSupportedException("Object type: " + p.GetType().ToString());
        }

        /// <summary>
        /// Forward task-mode mapping. Every member is named explicitly, so a new application value
        /// throws until a case is added here.
        /// </summary>
        internal static TaskMode TranslateTaskMode(BrametraTaskMode brametraTaskMode)
        {
            switch (brametraTaskMode)
            {
                case BrametraTaskMode.Normal:
                    return TaskMode.Normal;
                case BrametraTaskMode.Request:
                    return TaskMode.Request;
                case BrametraTaskMode.RequestAccepted:
                    return TaskMode.RequestAccepted;
                case BrametraTaskMode.RequestDeclined:
                    return TaskMode.RequestDeclined;
                case BrametraTaskMode.SelfDelegated:
                    return TaskMode.SelfDelegated;
                case BrametraTaskMode.Update:
                    return TaskMode.Update;
                default:
                    throw new ArgumentException("TaskMode: " + brametraTaskMode.ToString());
            }
        }

        /// <summary>
        /// The paging values are copied as given. Page size and offset limits are whatever the EWS
        /// FolderView constructor enforces.
        /// </summary>
        internal static FolderView TranslateFolderView(BrametraFolderView efv)
        {
            FolderView fv = new FolderView(efv.PageSize, efv.Offset, TranslateOffsetBasePoint(efv.OffsetBasePoint));
            fv.Traversal = TranslateFolderTraversal(efv.Traversal);
            fv.PropertySet = TranslatePropertySet(efv.PropertySet);
            return fv;
        }

        /// <summary>
        /// Same as TranslateFolderView but for items. Item traversal has no Deep option.
        /// </summary>
        internal static ItemView TranslateItemView(BrametraItemView eiv)
        {
            ItemView iv = new ItemView(eiv.PageSize, eiv.Offset, TranslateOffsetBasePoint(eiv.OffsetBasePoint));
            iv.Traversal = TranslateItemTraversal(eiv.Traversal);
            iv.PropertySet = TranslatePropertySet(eiv.PropertySet);
            return iv;
        }

        /// <summary>
        /// A null set stays null, so the EWS default property set applies. Properties without a
        /// mapping are skipped silently, so a requested field can simply be absent from the
        /// results.
        /// </summary>
        internal static PropertySet TranslatePropertySet(BrametraPropertySet brametraPropertySet)
        {
            if (brametraPropertySet == null) return null;

            PropertySet propertySet = new PropertySet(TranslateBasePropertySet(brametraPropertySet.BasePropertySet));
            PropertyDefinitionBase pdb = null;
            foreach (var epd in brametraPropertySet)
            {
                pdb = TranslatePropertyDefinition(epd);
                if (pdb != null) propertySet.Add(pdb);
            }
            return propertySet;
        }

        /// <summary>
        /// Returns null for unmapped definitions instead of throwing. A null argument makes the
        /// dictionary lookup throw ArgumentNullException.
        /// </summary>
        internal static PropertyDefinitionBase TranslatePropertyDefinition(BrametraPropertyDefinition p)
        {
            PropertyDefinitionBase pdb = null;

            if (epdToPdb_.TryGetValue(p, out pdb))
            {
                return pdb;
            }

            return null;
        }

        /// <summary>
        /// Recursively converts an application search filter tree into EWS search filters.
        /// Relational, collection, substring and Not filters are supported. Anything else,
        /// including a relational subtype not listed below, ends in NotImplementedException.
        /// </summary>
        internal static SearchFilter TranslateSearchFilter(BrametraSearchFilter brametraSearchFilter)
        {
            if (brametraSearchFilter is BrametraSearchFilter.RelationalFilter)
            {
                // Relational Filters
                var rf = (BrametraSearchFilter.RelationalFilter)brametraSearchFilter;
                // Returns null when the property has no mapping. The null is then handed to the
                // EWS filter constructor unchanged.
                PropertyDefinitionBase epd = TranslatePropertyDefinition(rf.PropertyDefinition);
                PropertyDefinitionBase otherPropertyDefinition = null;
                object otherValue = null;

                // A relational filter compares either against a constant value or against another
                // property. When Value is null, the other property definition is used instead.
                if (rf.Value == null)
                {
                    otherPropertyDefinition = TranslatePropertyDefinition(rf.OtherPropertyDefinition);
                }
                else
                {
                    otherValue = TranslateBrametraObject(rf.Value);
                }

                if (rf is BrametraSearchFilter.IsEqualTo)
                {
                    // otherValue is null exactly when the comparison is against another property.
                    // For a non-null Value, TranslateBrametraObject either returns non-null or
                    // throws.
                    if (otherValue == null)
                    {
                        return new SearchFilter.IsEqualTo(epd, otherPropertyDefinition);
                    }
                    else
                    {
                        return new SearchFilter.IsEqualTo(epd, otherValue);
                    }
                }
                else if (rf is BrametraSearchFilter.IsNotEqualTo)
                {
                    if (otherValue == null)
                    {
                        return new SearchFilter.IsNotEqualTo(epd, otherPropertyDefinition);
                    }
                    else
                    {
                        return new SearchFilter.IsNotEqualTo(epd, otherValue);
                    }
                }
                else if (rf is BrametraSearchFilter.IsGreaterThan)
                {
                    if (otherValue == null)
                    {
                        return new SearchFilter.IsGreaterThan(epd, otherPropertyDefinition);
                    }
                    else
                    {
                        return new SearchFilter.IsGreaterThan(epd, otherValue);
                    }
                }
                else if (rf is BrametraSearchFilter.IsGreaterThanOrEqualTo)
                {
                    if (otherValue == null)
                    {
                        return new SearchFilter.IsGreaterThanOrEqualTo(epd, otherPropertyDefinition);
                    }
                    else
                    {
                        return new SearchFilter.IsGreaterThanOrEqualTo(epd, otherValue);
                    }
                }
                else if (rf is BrametraSearchFilter.IsLessThan)
                {
                    if (otherValue == null)
                    {
                        return new SearchFilter.IsLessThan(epd, otherPropertyDefinition);
                    }
                    else
                    {
                        return new SearchFilter.IsLessThan(epd, otherValue);
                    }
                }
                else if (rf is BrametraSearchFilter.IsLessThanOrEqualTo)
                {
                    if (otherValue == null)
                    {
                        return new SearchFilter.IsLessThanOrEqualTo(epd, otherPropertyDefinition);
                    }
                    else
                    {
                        return new SearchFilter.IsLessThanOrEqualTo(epd, otherValue);
                    }
                }
            }
            else if (brametraSearchFilter is BrametraSearchFilter.SearchFilterCollection)
            {
                // Search Filter Collection
                var sfc = (BrametraSearchFilter.SearchFilterCollection)brametraSearchFilter;
                var newCollection = new SearchFilter.SearchFilterCollection(TranslateLogicalOperator(sfc.LogicalOperator));
                foreach (BrametraSearchFilter filter in sfc)
                {
                    // Child filters are translated in order. A failure in any child aborts the
                    // whole collection.
                    newCollection.Add(TranslateSearchFilter(filter));
                }
                return newCollection;
            }
            else if (brametraSearchFilter is BrametraSearchFilter.ContainsSubstring)
            {
                // Text Filters
                var csf = (BrametraSearchFilter.ContainsSubstring)brametraSearchFilter;
                // Only the property is looked up. The substring value is passed through
                // untranslated, so it is compared as given.
                return new SearchFilter.ContainsSubstring(TranslatePropertyDefinition(csf.PropertyDefinition),
                    csf.Value, TranslateContainmentMode(csf.ContainmentMode), TranslateComparisonMode(csf.ComparisonMode));
            }
            else if (brametraSearchFilter is BrametraSearchFilter.Not)
            {
                return new SearchFilter.Not(TranslateSearchFilter(((BrametraSearchFilter.Not)brametraSearchFilter).SearchFilter));
            }

            throw new NotImplementedException("TranslateSearchFilter is not implemented for " + brametraSearchFilter.GetType().ToString());
        }

        /// <summary>
        /// Only And and Or exist on both sides. Any other value throws rather than picking a
        /// default.
        /// </summary>
        internal static LogicalOperator TranslateLogicalOperator(BrametraLogicalOperator brametraLogicalOperator)
        {
            switch (brametraLogicalOperator)
            {
                case BrametraLogicalOperator.And:
                    return LogicalOperator.And;
                case BrametraLogicalOperator.Or:
                    return LogicalOperator.Or;
                default:
                    throw new ArgumentException("BrametraLogicalOperator: " + brametraLogicalOperator.ToString());
            }
        }

        internal static ComparisonMode TranslateComparisonMode(BrametraComparisonMode brametraComparisonMode)
        {
            switch (brametraComparisonMode)
            {
                case BrametraComparisonMode.Exact:
                    return ComparisonMode.Exact;
                case BrametraComparisonMode.IgnoreCase:
                    return ComparisonMode.IgnoreCase;
                case BrametraComparisonMode.IgnoreNonSpacingCharacters:
                    return ComparisonMode.IgnoreNonSpacingCharacters;
                case BrametraComparisonMode.IgnoreCaseAndNonSpacingCharacters:
                    return ComparisonMode.IgnoreCaseAndNonSpacingCharacters;
                default:
                    throw new ArgumentException("BrametraComparisonMode: " + brametraComparisonMode.ToString());
            }
        }

        internal static ContainmentMode TranslateContainmentMode(BrametraContainmentMode brametraContainmentMode)
        {
            switch (brametraContainmentMode)
            {
                case BrametraContainmentMode.FullString:
                    return ContainmentMode.FullString;
                case BrametraContainmentMode.Prefixed:
                    return ContainmentMode.Prefixed;
                case BrametraContainmentMode.Substring:
                    return ContainmentMode.Substring;
                case BrametraContainmentMode.PrefixOnWords:
                    return ContainmentMode.PrefixOnWords;
                case BrametraContainmentMode.ExactPhrase:
                    return ContainmentMode.ExactPhrase;
                default:
                    throw new ArgumentException("BrametraContainmentMode: " + brametraContainmentMode.ToString());
            }
        }

        internal static AppointmentType TranslateAppointmentType(BrametraAppointmentType brametraAppointmentType)
        {
            switch (brametraAppointmentType)
            {
                case BrametraAppointmentType.Single:
                    return AppointmentType.Single;
                case BrametraAppointmentType.Occurrence:
                    return AppointmentType.Occurrence;
                case BrametraAppointmentType.Exception:
                    return AppointmentType.Exception;
                case BrametraAppointmentType.RecurringMaster:
                    return AppointmentType.RecurringMaster;
                default:
                    throw new ArgumentException("BrametraAppointmentType: " + brametraAppointmentType.ToString());
            }
        }

        /// <summary>
        /// Returns object so the result can be used directly in the boxed-value paths above. The
        /// same conversion to UTC applies to values going to EWS and to values coming back from it.
        /// </summary>
        private static object TranslateDateTime(DateTime dateTime)
        {
            return dateTime.ToUniversalTime();
        }

        internal static BrametraTaskStatus TranslateTaskStatus(TaskStatus taskStatus)
        {
            switch (taskStatus)
            {
                case TaskStatus.Completed:
                    return BrametraTaskStatus.Completed;
                case TaskStatus.Deferred:
                    return BrametraTaskStatus.Deferred;
                case TaskStatus.InProgress:
                    return BrametraTaskStatus.InProgress;
                case TaskStatus.NotStarted:
                    return BrametraTaskStatus.NotStarted;
                case TaskStatus.WaitingOnOthers:
                    return BrametraTaskStatus.WaitingOnOthers;
                default:
                    throw new ArgumentException("TaskStatus: " + taskStatus.ToString());
            }
        }

        internal static BrametraTaskMode TranslateTaskMode(TaskMode taskMode)
        {
            switch (taskMode)
            {
                case TaskMode.Normal:
                    return BrametraTaskMode.Normal;
                case TaskMode.Request:
                    return BrametraTaskMode.Request;
                case TaskMode.RequestAccepted:
                    return BrametraTaskMode.RequestAccepted;
                case TaskMode.RequestDeclined:
                    return BrametraTaskMode.RequestDeclined;
                case TaskMode.SelfDelegated:
                    return BrametraTaskMode.SelfDelegated;
                case TaskMode.Update:
                    return BrametraTaskMode.Update;
                default:
                    throw new ArgumentException("TaskMode: " + taskMode.ToString());
            }
        }

        internal static BrametraMeetingResponseType TranslateMeetingResponseType(MeetingResponseType meetingResponseType)
        {
            switch (meetingResponseType)
            {
                case MeetingResponseType.Accept:
                    return BrametraMeetingResponseType.Accept;
                case MeetingResponseType.Decline:
                    return BrametraMeetingResponseType.Decline;
                case MeetingResponseType.NoResponseReceived:
                    return BrametraMeetingResponseType.NoResponseReceived;
                case MeetingResponseType.Organizer:
                    return BrametraMeetingResponseType.Organizer;
                case MeetingResponseType.Tentative:
                    return BrametraMeetingResponseType.Tentative;
                case MeetingResponseType.Unknown:
                    return BrametraMeetingResponseType.Unknown;
                default:
                    throw new ArgumentException("MeetingResponseType: " + meetingResponseType.ToString());
            }
        }

        internal static BrametraAppointmentType TranslateAppointmentType(AppointmentType appointmentType)
        {
            switch (appointmentType)
            {
                case AppointmentType.Exception:
                    return BrametraAppointmentType.Exception;
                case AppointmentType.Occurrence:
                    return BrametraAppointmentType.Occurrence;
                case AppointmentType.RecurringMaster:
                    return BrametraAppointmentType.RecurringMaster;
                case AppointmentType.Single:
                    return BrametraAppointmentType.Single;
                default:
                    throw new ArgumentException("AppointmentType: " + appointmentType.ToString());
            }
        }

        /// <summary>
        /// A well-known folder name takes priority over a concrete folder id. The cast to
        /// EwsFolderId on this path assumes that subtype. If the name has no EWS counterpart, such
        /// as HistoricalItems, the method falls back to the stored EWS id.
        /// </summary>
        internal static FolderId TranslateFolderId(BrametraFolderId brametraFolderId)
        {
            if (brametraFolderId.WellknownFolderName.HasValue)
            {
                // A null mailbox yields a FolderId for the caller's own mailbox. Otherwise the
                // folder is resolved in the given SMTP mailbox.
                Mailbox mailbox = TranslateMailbox(((EwsFolderId)brametraFolderId).Mailbox);
                WellKnownFolderName? folderName = TranslateWellKnownFolderName(brametraFolderId.WellknownFolderName);

                if (folderName.HasValue)
                {
                    return new FolderId(folderName.Value, mailbox);
                }
            }

            EwsFolderId ewsFolderId = brametraFolderId as EwsFolderId;
            if (ewsFolderId != null)
            {
                return ewsFolderId.FolderID;
            }

            // Reached when the id is neither a mapped well-known folder nor an EwsFolderId.
            throw new System.InvalidCastException("TODO: localize: Invalid folder id");
        }

        /// <summary>
        /// A null mailbox returns null, which the FolderId constructor treats as the current user's
        /// mailbox. Only the SMTP address is carried over.
        /// </summary>
        private static Mailbox TranslateMailbox(EwsMailbox ewsMailbox)
        {
            if (ewsMailbox == null) return null;
            return new Microsoft.Exchange.WebServices.Data.Mailbox(ewsMailbox.SmtpAddress);
        }

        /// <summary>
        /// Only ids produced by this EWS layer can be translated. Any other BrametraItemId
        /// implementation throws.
        /// </summary>
        internal static ItemId TranslateItemId(BrametraItemId brametraItemId)
        {
            EwsItemId ewsItemId = brametraItemId as EwsItemId;
            if (ewsItemId != null)
            {
                return ewsItemId.ItemID;
            }

            throw new System.InvalidCastException("TODO: localize: Invalid item id");
        }

        /// <summary>
        /// Null input, and HistoricalItems, which has no EWS well-known folder, both return null.
        /// Callers treat null as "no well-known folder". Values not listed in the switch throw
        /// ArgumentException.
        /// </summary>
        internal static WellKnownFolderName? TranslateWellKnownFolderName(BrametraWellKnownFolderName? brametraFolderName)
        {
            // HistoricalItems is an application-only folder name and is deliberately mapped to
            // null rather than to an exception.
            if (!brametraFolderName.HasValue ||
                brametraFolderName == BrametraWellKnownFolderName.HistoricalItems) return null;

            if (brametraFolderName.HasValue)
            {
                switch (brametraFolderName.Value)
                {
                    case BrametraWellKnownFolderName.Calendar:
                        return WellKnownFolderName.Calendar;
                    case BrametraWellKnownFolderName.Contacts:
                        return WellKnownFolderName.Contacts;
                    case BrametraWellKnownFolderName.DeletedItems:
                        return WellKnownFolderName.DeletedItems;
                    case BrametraWellKnownFolderName.Drafts:
                        return WellKnownFolderName.Drafts;
                    case BrametraWellKnownFolderName.Inbox:
                        return WellKnownFolderName.Inbox;
                    case BrametraWellKnownFolderName.Journal:
                        return WellKnownFolderName.Journal;
                    case BrametraWellKnownFolderName.Notes:
                        return WellKnownFolderName.Notes;
                    case BrametraWellKnownFolderName.Outbox:
                        return WellKnownFolderName.Outbox;
                    case BrametraWellKnownFolderName.SentItems:
                        return WellKnownFolderName.SentItems;
                    case BrametraWellKnownFolderName.Tasks:
                        return WellKnownFolderName.Tasks;
                    case BrametraWellKnownFolderName.MsgFolderRoot:
                        return WellKnownFolderName.MsgFolderRoot;
                    case BrametraWellKnownFolderName.PublicFoldersRoot:
                        return WellKnownFolderName.PublicFoldersRoot;
                    case BrametraWellKnownFolderName.Root:
                        return WellKnownFolderName.Root;
                    case BrametraWellKnownFolderName.JunkEmail:
                        return WellKnownFolderName.JunkEmail;
                    case BrametraWellKnownFolderName.SearchFolders:
                        return WellKnownFolderName.SearchFolders;
                    case BrametraWellKnownFolderName.VoiceMail:
                        return WellKnownFolderName.VoiceMail;
                    case BrametraWellKnownFolderName.RecoverableItemsRoot:
                        return WellKnownFolderName.RecoverableItemsRoot;
                    case BrametraWellKnownFolderName.RecoverableItemsDeletions:
                        return WellKnownFolderName.RecoverableItemsDeletions;
                    case BrametraWellKnownFolderName.RecoverableItemsVersions:
                        return WellKnownFolderName.RecoverableItemsVersions;
                    case BrametraWellKnownFolderName.RecoverableItemsPurges:
                        return WellKnownFolderName.RecoverableItemsPurges;
                    case BrametraWellKnownFolderName.RecoverableItemsDiscoveryHolds:
                        return WellKnownFolderName.RecoverableItemsDiscoveryHolds;
                    case BrametraWellKnownFolderName.RecoverableItemsSubstrateHolds:
                        return WellKnownFolderName.RecoverableItemsSubstrateHolds;
                    case BrametraWellKnownFolderName.ArchiveRoot:
                        return WellKnownFolderName.ArchiveRoot;
                    case BrametraWellKnownFolderName.ArchiveInbox:
                        return WellKnownFolderName.ArchiveInbox;
                    case BrametraWellKnownFolderName.ArchiveMsgFolderRoot:
                        return WellKnownFolderName.ArchiveMsgFolderRoot;
                    case BrametraWellKnownFolderName.ArchiveDeletedItems:
                        return WellKnownFolderName.ArchiveDeletedItems;
                    case BrametraWellKnownFolderName.ArchiveRecoverableItemsRoot:
                        return WellKnownFolderName.ArchiveRecoverableItemsRoot;
                    case BrametraWellKnownFolderName.ArchiveRecoverableItemsDeletions:
                        return WellKnownFolderName.ArchiveRecoverableItemsDeletions;
                    case BrametraWellKnownFolderName.ArchiveRecoverableItemsVersions:
                        return WellKnownFolderName.ArchiveRecoverableItemsVersions;
                    case BrametraWellKnownFolderName.ArchiveRecoverableItemsPurges:
                        return WellKnownFolderName.ArchiveRecoverableItemsPurges;
                    case BrametraWellKnownFolderName.ArchiveRecoverableItemsDiscoveryHolds:
                        return WellKnownFolderName.ArchiveRecoverableItemsDiscoveryHolds;
                    case BrametraWellKnownFolderName.ArchiveRecoverableItemsSubstrateHolds:
                        return WellKnownFolderName.ArchiveRecoverableItemsSubstrateHolds;
                    case BrametraWellKnownFolderName.SyncIssues:
                        return WellKnownFolderName.SyncIssues;
                    case BrametraWellKnownFolderName.Conflicts:
                        return WellKnownFolderName.Conflicts;
                    case BrametraWellKnownFolderName.LocalFailures:
                        return WellKnownFolderName.LocalFailures;
                    case BrametraWellKnownFolderName.ServerFailures:
                        return WellKnownFolderName.ServerFailures;
                    case BrametraWellKnownFolderName.RecipientCache:
                        return WellKnownFolderName.RecipientCache;
                    case BrametraWellKnownFolderName.QuickContacts:
                        return WellKnownFolderName.QuickContacts;
                    case BrametraWellKnownFolderName.ConversationHistory:
                        return WellKnownFolderName.ConversationHistory;
                    case BrametraWellKnownFolderName.AdminAuditLogs:
                        return WellKnownFolderName.AdminAuditLogs;
                    case BrametraWellKnownFolderName.ToDoSearch:
                        return WellKnownFolderName.ToDoSearch;
                    case BrametraWellKnownFolderName.MyContacts:
                        return WellKnownFolderName.MyContacts;
                    case BrametraWellKnownFolderName.Directory:
                        return WellKnownFolderName.Directory;
                    case BrametraWellKnownFolderName.IMContactList:
                        return WellKnownFolderName.IMContactList;
                    case BrametraWellKnownFolderName.PeopleConnect:
                        return WellKnownFolderName.PeopleConnect;
                    case BrametraWellKnownFolderName.Favorites:
                        return WellKnownFolderName.Favorites;
                }
            }

            throw new ArgumentException("BrametraWellKnownFolderName: " + brametraFolderName.ToString());
        }

        internal static OffsetBasePoint TranslateOffsetBasePoint(BrametraOffsetBasePoint brametraOffsetBasePoint)
        {
            switch (brametraOffsetBasePoint)
            {
                case BrametraOffsetBasePoint.Beginning:
                    return OffsetBasePoint.Beginning;
                case BrametraOffsetBasePoint.End:
                    return OffsetBasePoint.End;
                default:
                    throw new ArgumentException("BrametraOffsetBasePoint: " + brametraOffsetBasePoint.ToString());
            }
        }

        internal static FolderTraversal TranslateFolderTraversal(BrametraFolderTraversal brametraFolderTraversal)
        {
            switch (brametraFolderTraversal)
            {
                case BrametraFolderTraversal.Shallow:
                    return FolderTraversal.Shallow;
                case BrametraFolderTraversal.Deep:
                    return FolderTraversal.Deep;
                case BrametraFolderTraversal.SoftDeleted:
                    return FolderTraversal.SoftDeleted;
                default:
                    throw new ArgumentException("BrametraFolderTraversal: " + brametraFolderTraversal.ToString());
            }
        }

        internal static BasePropertySet TranslateBasePropertySet(BrametraBasePropertySet brametraBasePropertySet)
        {
            switch (brametraBasePropertySet)
            {
                case BrametraBasePropertySet.IdOnly:
                    return BasePropertySet.IdOnly;
                case BrametraBasePropertySet.FirstClassProperties:
                    return BasePropertySet.FirstClassProperties;
                default:
                    throw new ArgumentException("BrametraBasePropertySet: " + brametraBasePropertySet.ToString());
            }
        }

        internal static ItemTraversal TranslateItemTraversal(BrametraItemTraversal brametraItemTraversal)
        {
            switch (brametraItemTraversal)
            {
                case BrametraItemTraversal.Shallow:
                    return ItemTraversal.Shallow;
                case BrametraItemTraversal.SoftDeleted:
                    return ItemTraversal.SoftDeleted;
                case BrametraItemTraversal.Associated:
                    return ItemTraversal.Associated;
                default:
                    throw new ArgumentException("BrametraItemTraversal: " + brametraItemTraversal.ToString());
            }
        }

        /// <summary>
        /// Only the display name is passed through ReplaceInvalidXmlCharacters. Address and routing
        /// type are sent unchanged. A null argument fails on the first member access.
        /// </summary>
        internal static EmailAddress TranslateEmailAddress(BrametraEmailAddress brametraEmailAddress)
        {
            return new EmailAddress(StringUtils.ReplaceInvalidXmlCharacters(brametraEmailAddress.Name),
                brametraEmailAddress.Address, brametraEmailAddress.RoutingType);
        }

        internal static Sensitivity TranslateSensitivity(BrametraSensitivity sensitivity)
        {
            switch (sensitivity)
            {
                case BrametraSensitivity.Normal:
                    return Sensitivity.Normal;
                case BrametraSensitivity.Personal:
                    return Sensitivity.Personal;
                case BrametraSensitivity.Private:
                    return Sensitivity.Private;
                case BrametraSensitivity.Confidential:
                    return Sensitivity.Confidential;
                default:
                    throw new ArgumentException("BrametraSensitivity: " + sensitivity.ToString());
            }
        }

        /// <summary>
        /// Builds a new EWS list from the application list. Changes to one list after conversion do
        /// not affect the other.
        /// </summary>
        internal static StringList TranslateStringList(BrametraStringList stringList)
        {
            return new StringList(stringList);
        }

        internal static Importance TranslateImportance(BrametraImportance importance)
        {
            switch (importance)
            {
                case BrametraImportance.Low:
                    return Importance.Low;
                case BrametraImportance.Normal:
                    return Importance.Normal;
                case BrametraImportance.High:
                    return Importance.High;
                default:
                    throw new ArgumentException("BrametraImportance: " + importance.ToString());
            }
        }

        /// <summary>
        /// Null maps to null. For a value that is not listed, the switch falls through to the
        /// ArgumentException below.
        /// </summary>
        internal static PhysicalAddressIndex? TranslatePhysicalAddressIndex(BrametraPhysicalAddressIndex? value)
        {
            if (value == null) return null;

            if (value.HasValue)
            {
                switch (value.Value)
                {
                    case BrametraPhysicalAddressIndex.None:
                        return PhysicalAddressIndex.None;
                    case BrametraPhysicalAddressIndex.Home:
                        return PhysicalAddressIndex.Home;
                    case BrametraPhysicalAddressIndex.Business:
                        return PhysicalAddressIndex.Business;
                    case BrametraPhysicalAddressIndex.Other:
                        return PhysicalAddressIndex.Other;
                }
            }

            throw new ArgumentException("BrametraPhysicalAddressIndex: " + value.ToString());

        }

        internal static DeleteMode TranslateDeleteMode(BrametraDeleteMode deleteMode)
        {
            switch (deleteMode)
            {
                case BrametraDeleteMode.HardDelete:
                    return DeleteMode.HardDelete;
                case BrametraDeleteMode.MoveToDeletedItems:
                    return DeleteMode.MoveToDeletedItems;
                default:
                    throw new ArgumentException("BrametraDeleteMode: " + deleteMode.ToString());
            }
        }

        /// <summary>
        /// Converts the file-as choice to the string form stored by EWS. Unknown values become
        /// "None" instead of throwing. The names differ from the enum members, for example
        /// GivenName becomes "FirstName" and SurnameCommaGivenName becomes "LastCommaFirst".
        /// </summary>
        internal static string TranslateFileUnderId(BrametraFileUnderId fileUnderId)
        {
            switch (fileUnderId)
            {
                case BrametraFileUnderId.Empty:
                    return "Empty";
                case BrametraFileUnderId.DisplayName:
                    return "DisplayName";
                case BrametraFileUnderId.GivenName:
                    return "FirstName";
                case BrametraFileUnderId.Surname:
                    return "LastName";
                case BrametraFileUnderId.Company:
                    return "Company";
                case BrametraFileUnderId.SurnameCommaGivenName:
                    return "LastCommaFirst";
                case BrametraFileUnderId.CompanySurnameCommaGivenName:
                    return "CompanyLastCommaFirst";
                case BrametraFileUnderId.SurnameCommaGivenNameCompany:
                    return "LastCommaFirstCompany";
                case BrametraFileUnderId.SurnameGivenName:
                    return "LastFirst";
                case BrametraFileUnderId.SurnameSpaceGivenName:
                    return "LastSpaceFirst";
                case BrametraFileUnderId.CompanySurnameGivenName:
                    return "CompanyLastFirst";
                case BrametraFileUnderId.CompanySurnameSpaceGivenName:
                    return "CompanyLastSpaceFirst";
                case BrametraFileUnderId.SurnameGivenNameCompany:
                    return "LastFirstCompany";
                case BrametraFileUnderId.SurnameSpaceGivenNameCompany:
                    return "LastSpaceFirstCompany";
                case BrametraFileUnderId.SurnameGivenNameMiddleSuffix:
                    return "LastFirstMiddleSuffix";
                case BrametraFileUnderId.GivenNameSpaceSurname:
                    return "FirstSpaceLast";
                case BrametraFileUnderId.SurnameGivenNameSuffix:
                    return "LastFirstSuffix";
                default:
                    return "None";
            }
        }

        /// <summary>
        /// Forward busy-status mapping. Unknown values throw here, while the string overload below
        /// returns null instead.
        /// </summary>
        internal static LegacyFreeBusyStatus TranslateBusyStatus(BrametraBusyStatus busyStatus)
        {
            switch (busyStatus)
            {
                case BrametraBusyStatus.olFree:
                    return LegacyFreeBusyStatus.Free;
                case BrametraBusyStatus.olTentative:
                    return LegacyFreeBusyStatus.Tentative;
                case BrametraBusyStatus.olBusy:
                    return LegacyFreeBusyStatus.Busy;
                case BrametraBusyStatus.olOutOfOffice:
                    return LegacyFreeBusyStatus.OOF;
                case BrametraBusyStatus.olWorkingElsewhere:
                    return LegacyFreeBusyStatus.WorkingElsewhere;
            }

            throw new ArgumentException("BrametraBusyStatus: " + busyStatus.ToString());
        }


        /// <summary>
        /// Unlike the forward lookup, an unmapped EWS definition throws NotSupportedException. The
        /// lookup uses the reverse map built in the static constructor.
        /// </summary>
        internal static BrametraPropertyDefinition TranslatePropertyDefinition(PropertyDefinition p)
        {
            BrametraPropertyDefinition epd = null;

            if (pdbToEpd_.TryGetValue(p, out epd))
            {
                return epd;
            }

            throw new NotSupportedException("Not supported PropertyDefinition:" + p.ToString());
        }

        /// <summary>
        /// Inverse of TranslateBrametraObject for values read from EWS. parentItem is needed only
        /// to build attachment wrappers. Null p fails at the final GetType call, and unlisted types
        /// throw NotSupportedException.
        /// </summary>
        internal static object TranslateExchangeObject(EwsItem parentItem, object p)
        {
            if (p is string)
            {
                return p;
            }

            if (p is bool)
            {
                return p;
            }

            if (p is int)
            {
                return p;
            }

            if (p is DateTime)
            {
                return TranslateDateTime((DateTime)p);
            }

            if (p is TimeSpan)
            {
                return p;
            }

            if (p is double)
            {
                return p;
            }

            // Raw binary values are wrapped so that callers receive the application's binary type
            // rather than a bare array.
            if (p is byte[])
            {
                return new BrametraBinaryProperty((byte[])p);
            }

            if (p is EmailAddress)
            {
                return TranslateEmailAddress((EmailAddress)p);
            }

            if (p is EmailAddressCollection)
            {
                return TranslateEmailAddressCollection((EmailAddressCollection)p);
            }

            if (p is Sensitivity)
            {
                return TranslateSensitivity((Sensitivity)p);
            }

            if (p is Importance)
            {
                return TranslateImportance((Importance)p);
            }

            if (p is MessageBody)
            {
                return TranslateMessageBody((MessageBody)p);
            }

            if (p is StringList)
            {
                return TranslateStringList((StringList)p);
            }

            if (p is AttachmentCollection)
            {
                return TranslateAttachmentCollection(parentItem, (AttachmentCollection)p);
            }

            if (p is WellKnownFolderName)
            {
                return TranslateWellKnownFolderName((WellKnownFolderName)p);
            }

            // A boxed PhysicalAddressIndex matches here. It is then passed to the nullable
            // overload, which always returns a value for the four known members.
            if (p is PhysicalAddressIndex)
            {
                return TranslatePhysicalAddressIndex((PhysicalAddressIndex)p);
            }

            if (p is AppointmentType)
            {
                return TranslateAppointmentType((AppointmentType)p);
            }

            if (p is MeetingResponseType)
            {
                return TranslateMeetingResponseType((MeetingResponseType)p);
            }

            if (p is TaskMode)
            {
                return TranslateTaskMode((TaskMode)p);
            }

            if (p is TaskStatus)
            {
                return TranslateTaskStatus((TaskStatus)p);
            }

            // The collection tests come before the single-item tests. A collection is never an
            // OccurrenceInfo, so the order does not change the result, but keeping them grouped
            // makes this easier to follow.
            if (p is OccurrenceInfoCollection)
            {
                return TranslateOccurrenceInfoCollection((OccurrenceInfoCollection)p);
            }

            if (p is OccurrenceInfo)
            {
                return TranslateOccurrenceInfo((OccurrenceInfo)p);
            }

            if (p is DeletedOccurrenceInfoCollection)
            {
                return TranslateDeletedOccurrenceInfoCollection((DeletedOccurrenceInfoCollection)p);
            }

            if (p is DeletedOccurrenceInfo)
            {
                return TranslateDeletedOccurrenceInfo((DeletedOccurrenceInfo)p);
            }

            throw new NotSupportedException("Object type: " + p.GetType().ToString());
        }

        /// <summary>
        /// Paging fields are copied as-is so the caller can request the next page. Each folder is
        /// wrapped with the same data service.
        /// </summary>
        internal static BrametraFindFoldersResults TranslateFindFoldersResults(EwsDataService ewsDataService,
            Microsoft.Exchange.WebServices.Data.FindFoldersResults ffr)
        {
            BrametraFindFoldersResults brametraFindItemsResults = new BrametraFindFoldersResults();
            brametraFindItemsResults.MoreAvailable = ffr.MoreAvailable;
            brametraFindItemsResults.NextPageOffset = ffr.NextPageOffset;
            brametraFindItemsResults.TotalCount = ffr.TotalCount;
            foreach (var item in ffr.Folders)
            {
                brametraFindItemsResults.Folders.Add(new EwsFolder(ewsDataService, item));
            }

            return brametraFindItemsResults;
        }

        /// <summary>
        /// Items are converted one by one through TranslateItem, so each keeps its most specific
        /// wrapper type. The order of results is preserved.
        /// </summary>
        internal static BrametraFindItemsResults<BrametraItem> TranslateFindItemsResults(EwsDataService ewsDataService, Microsoft.Exchange.WebServices.Data.FindItemsResults<Item> fir)
        {
            BrametraFindItemsResults<BrametraItem> brametraFindItemsResults = new BrametraFindItemsResults<BrametraItem>();
            brametraFindItemsResults.MoreAvailable = fir.MoreAvailable;
            brametraFindItemsResults.NextPageOffset = fir.NextPageOffset;
            brametraFindItemsResults.TotalCount = fir.TotalCount;
            foreach (var item in fir.Items)
            {
                BrametraItem brametraItem = TranslateItem(ewsDataService, item);
                brametraFindItemsResults.Items.Add(brametraItem);
            }

            return brametraFindItemsResults;
        }

        /// <summary>
        /// Wraps an EWS item in the application type that matches its runtime class. The data
        /// service is passed on so the wrapper can make further calls.
        /// </summary>
        internal static BrametraItem TranslateItem(EwsDataService ewsDataService, Item item)
        {
            BrametraItem brametraItem = null;

            // Order matters. MeetingResponse, MeetingRequest and MeetingCancellation derive from
            // EmailMessage in the EWS API, so they must be tested before the EmailMessage branch
            // or they would be wrapped as plain mail.
            if (item is Appointment)
            {
                brametraItem = new EwsAppointment(ewsDataService, (Appointment)item);
            }
            else if (item is Contact)
            {
                brametraItem = new EwsContact(ewsDataService, (Contact)item);
            }
            else if (item is Task)
            {
                brametraItem = new EwsTask(ewsDataService, (Task)item);
            }
            else if (item is MeetingResponse)
            {
                brametraItem = new EwsMeetingResponse(ewsDataService, (MeetingResponse)item);
            }
            else if (item is MeetingRequest)
            {
                brametraItem = new EwsMeetingRequest(ewsDataService, (MeetingRequest)item);
            }
            else if (item is MeetingCancellation)
            {
                brametraItem = new EwsMeetingCancellation(ewsDataService, (MeetingCancellation)item);
            }
            else if (item is EmailMessage)
            {
                // ItemClass is read only when the property bag already holds it, because reading
                // an unloaded property from an EWS item throws. An item fetched without ItemClass
                // falls through as an ordinary email message.
                string itemClass = item.PropertyBag.Properties.ContainsKey(ItemSchema.ItemClass) ? item.ItemClass : "";
                // Sticky notes and activities come back from EWS as EmailMessage. They are told
                // apart only by an exact, case-sensitive ItemClass match, so a derived class such
                // as one with a suffix is treated as mail.
                if (itemClass == "IPM.StickyNote")
                {
                    brametraItem = new EwsStickyNote(ewsDataService, (EmailMessage)item);
                }
                else if (itemClass == "IPM.Activity")
                {
                    brametraItem = new EwsActivity(ewsDataService, (EmailMessage)item);
                }
                else
                {
                    brametraItem = new EwsEmailMessage(ewsDataService, (EmailMessage)item);
                }
            }
            else if (item is ContactGroup)
            {
                brametraItem = new EwsContactGroup(ewsDataService, (ContactGroup)item);
            }
            else
            {
                // Any other item type, including ones added to EWS later, is wrapped in the
                // generic EwsItem rather than rejected.
                brametraItem = new EwsItem(ewsDataService, item);
            }

            return brametraItem;
        }

        /// <summary>
        /// Reverse folder-name mapping. Null maps to null, and any EWS folder name not listed
        /// throws rather than returning null.
        /// </summary>
        internal static BrametraWellKnownFolderName? TranslateWellKnownFolderName(WellKnownFolderName? folderName)
        {
            if (!folderName.HasValue) return null;

            if (folderName.HasValue)
            {
                switch (folderName.Value)
                {
                    case WellKnownFolderName.Calendar:
                        return BrametraWellKnownFolderName.Calendar;
                    case WellKnownFolderName.Contacts:
                        return BrametraWellKnownFolderName.Contacts;
                    case WellKnownFolderName.DeletedItems:
                        return BrametraWellKnownFolderName.DeletedItems;
                    case WellKnownFolderName.Drafts:
                        return BrametraWellKnownFolderName.Drafts;
                    case WellKnownFolderName.Inbox:
                        return BrametraWellKnownFolderName.Inbox;
                    case WellKnownFolderName.Journal:
                        return BrametraWellKnownFolderName.Journal;
                    case WellKnownFolderName.Notes:
                        return BrametraWellKnownFolderName.Notes;
                    case WellKnownFolderName.Outbox:
                        return BrametraWellKnownFolderName.Outbox;
                    case WellKnownFolderName.SentItems:
                        return BrametraWellKnownFolderName.SentItems;
                    case WellKnownFolderName.Tasks:
                        return BrametraWellKnownFolderName.Tasks;
                    case WellKnownFolderName.MsgFolderRoot:
                        return BrametraWellKnownFolderName.MsgFolderRoot;
                    case WellKnownFolderName.PublicFoldersRoot:
                        return BrametraWellKnownFolderName.PublicFoldersRoot;
                    case WellKnownFolderName.Root:
                        return BrametraWellKnownFolderName.Root;
                    case WellKnownFolderName.JunkEmail:
                        return BrametraWellKnownFolderName.JunkEmail;
                    case WellKnownFolderName.SearchFolders:
                        return BrametraWellKnownFolderName.SearchFolders;
                    case WellKnownFolderName.VoiceMail:
                        return BrametraWellKnownFolderName.VoiceMail;
                    case WellKnownFolderName.RecoverableItemsRoot:
                        return BrametraWellKnownFolderName.RecoverableItemsRoot;
                    case WellKnownFolderName.RecoverableItemsDeletions:
                        return BrametraWellKnownFolderName.RecoverableItemsDeletions;
                    case WellKnownFolderName.RecoverableItemsVersions:
                        return BrametraWellKnownFolderName.RecoverableItemsVersions;
                    case WellKnownFolderName.RecoverableItemsPurges:
                        return BrametraWellKnownFolderName.RecoverableItemsPurges;
                    case WellKnownFolderName.RecoverableItemsDiscoveryHolds:
                        return BrametraWellKnownFolderName.RecoverableItemsDiscoveryHolds;
                    case WellKnownFolderName.RecoverableItemsSubstrateHolds:
                        return BrametraWellKnownFolderName.RecoverableItemsSubstrateHolds;
                    case WellKnownFolderName.ArchiveRoot:
                        return BrametraWellKnownFolderName.ArchiveRoot;
                    case WellKnownFolderName.ArchiveInbox:
                        return BrametraWellKnownFolderName.ArchiveInbox;
                    case WellKnownFolderName.ArchiveMsgFolderRoot:
                        return BrametraWellKnownFolderName.ArchiveMsgFolderRoot;
                    case WellKnownFolderName.ArchiveDeletedItems:
                        return BrametraWellKnownFolderName.ArchiveDeletedItems;
                    case WellKnownFolderName.ArchiveRecoverableItemsRoot:
                        return BrametraWellKnownFolderName.ArchiveRecoverableItemsRoot;
                    case WellKnownFolderName.ArchiveRecoverableItemsDeletions:
                        return BrametraWellKnownFolderName.ArchiveRecoverableItemsDeletions;
                    case WellKnownFolderName.ArchiveRecoverableItemsVersions:
                        return BrametraWellKnownFolderName.ArchiveRecoverableItemsVersions;
                    case WellKnownFolderName.ArchiveRecoverableItemsPurges:
                        return BrametraWellKnownFolderName.ArchiveRecoverableItemsPurges;
                    case WellKnownFolderName.ArchiveRecoverableItemsDiscoveryHolds:
                        return BrametraWellKnownFolderName.ArchiveRecoverableItemsDiscoveryHolds;
                    case WellKnownFolderName.ArchiveRecoverableItemsSubstrateHolds:
                        return BrametraWellKnownFolderName.ArchiveRecoverableItemsSubstrateHolds;
                    case WellKnownFolderName.SyncIssues:
                        return BrametraWellKnownFolderName.SyncIssues;
                    case WellKnownFolderName.Conflicts:
                        return BrametraWellKnownFolderName.Conflicts;
                    case WellKnownFolderName.LocalFailures:
                        return BrametraWellKnownFolderName.LocalFailures;
                    case WellKnownFolderName.ServerFailures:
                        return BrametraWellKnownFolderName.ServerFailures;
                    case WellKnownFolderName.RecipientCache:
                        return BrametraWellKnownFolderName.RecipientCache;
                    case WellKnownFolderName.QuickContacts:
                        return BrametraWellKnownFolderName.QuickContacts;
                    case WellKnownFolderName.ConversationHistory:
                        return BrametraWellKnownFolderName.ConversationHistory;
                    case WellKnownFolderName.AdminAuditLogs:
                        return BrametraWellKnownFolderName.AdminAuditLogs;
                    case WellKnownFolderName.ToDoSearch:
                        return BrametraWellKnownFolderName.ToDoSearch;
                    case WellKnownFolderName.MyContacts:
                        return BrametraWellKnownFolderName.MyContacts;
                    case WellKnownFolderName.Directory:
                        return BrametraWellKnownFolderName.Directory;
                    case WellKnownFolderName.IMContactList:
                        return BrametraWellKnownFolderName.IMContactList;
                    case WellKnownFolderName.PeopleConnect:
                        return BrametraWellKnownFolderName.PeopleConnect;
                    case WellKnownFolderName.Favorites:
                        return BrametraWellKnownFolderName.Favorites;
                }
            }

            throw new ArgumentException("WellKnownFolderName: " + folderName.ToString());
        }

        /// <summary>
        /// Preserves the order of recipients. Each entry goes through the null-tolerant
        /// single-address overload.
        /// </summary>
        internal static BrametraEmailAddressCollection TranslateEmailAddressCollection(EmailAddressCollection emailAddressCollection)
        {
            BrametraEmailAddressCollection eac = new BrametraEmailAddressCollection();
            foreach (var emailAddress in emailAddressCollection)
            {
                eac.Add(TranslateEmailAddress(emailAddress));
            }
            return eac;
        }

        /// <summary>
        /// Null maps to null, so an absent sender or recipient stays absent.
        /// </summary>
        internal static BrametraEmailAddress TranslateEmailAddress(EmailAddress emailAddress)
        {
            if (emailAddress == null)
            {
                return null;
            }

            return new BrametraEmailAddress(emailAddress.Name, emailAddress.Address, emailAddress.RoutingType);
        }

        internal static BrametraOccurrenceInfoCollection TranslateOccurrenceInfoCollection(OccurrenceInfoCollection occurrenceInfoCollection)
        {
            BrametraOccurrenceInfoCollection eoc = new BrametraOccurrenceInfoCollection();
            foreach (var item in occurrenceInfoCollection)
            {
                eoc.Add(TranslateOccurrenceInfo(item));
            }

            return eoc;
        }

        /// <summary>
        /// The EWS item id is wrapped so that it can later be translated back by TranslateItemId.
        /// Null maps to null.
        /// </summary>
        internal static BrametraOccurrenceInfo TranslateOccurrenceInfo(OccurrenceInfo occurrenceInfo)
        {
            if (occurrenceInfo == null)
            {
                return null;
            }

            return new BrametraOccurrenceInfo(new EwsItemId(occurrenceInfo.ItemId), occurrenceInfo.Start,
                occurrenceInfo.End, occurrenceInfo.OriginalStart);
        }

        /// <summary>
        /// Reverse of the overload above. EWS offers no way to build an occurrence on the client
        /// (occurrences are only read from the server), so this always throws, like any other
        /// value TranslateBrametraObject cannot express.
        /// </summary>
        internal static OccurrenceInfo TranslateOccurrenceInfo(BrametraOccurrenceInfo occurrenceInfo)
        {
            throw new NotSupportedException("Object type: " + typeof(BrametraOccurrenceInfo).ToString());
        }

        internal static BrametraDeletedOccurrenceInfoCollection TranslateDeletedOccurrenceInfoCollection(DeletedOccurrenceInfoCollection occurrenceInfoCollection)
        {
            BrametraDeletedOccurrenceInfoCollection eoc = new BrametraDeletedOccurrenceInfoCollection();
            foreach (var item in occurrenceInfoCollection)
            {
                eoc.Add(TranslateDeletedOccurrenceInfo(item));
            }

            return eoc;
        }

        /// <summary>
        /// Only the original start time survives. Deleted occurrences carry no item id to keep.
        /// </summary>
        internal static BrametraDeletedOccurrenceInfo TranslateDeletedOccurrenceInfo(DeletedOccurrenceInfo occurrenceInfo)
        {
            if (occurrenceInfo == null)
            {
                return null;
            }

            return new BrametraDeletedOccurrenceInfo(occurrenceInfo.OriginalStart);
        }

        /// <summary>
        /// Unknown EWS sensitivity values throw instead of defaulting to Normal.
        /// </summary>
        internal static BrametraSensitivity TranslateSensitivity(Sensitivity sensitivity)
        {
            switch (sensitivity)
            {
                case Sensitivity.Confidential:
                    return BrametraSensitivity.Confidential;
                case Sensitivity.Normal:
                    return BrametraSensitivity.Normal;
                case Sensitivity.Personal:
                    return BrametraSensitivity.Personal;
                case Sensitivity.Private:
                    return BrametraSensitivity.Private;
            }

            throw new ArgumentException("Sensitivity: " + sensitivity.ToString());
        }

        /// <summary>
        /// Only file and item attachments are carried over. Any other attachment type is dropped
        /// without error. Each wrapper keeps a reference to the parent item.
        /// </summary>
        internal static BrametraAttachmentCollection TranslateAttachmentCollection(BrametraItem parentItem, AttachmentCollection attachmentCollection)
        {
            BrametraAttachmentCollection eac = new BrametraAttachmentCollection();

            foreach (var attachment in attachmentCollection)
            {
                FileAttachment fa = attachment as FileAttachment;
                if (fa != null)
                {
                    eac.AddAttachment(new EwsFileAttachment(parentItem, fa));
                    continue;
                }

                ItemAttachment ia = attachment as ItemAttachment;
                if (ia != null)
                {
                    eac.AddAttachment(new EwsItemAttachment(parentItem, ia));
                    continue;
                }
            }

            return eac;
        }

        /// <summary>
        /// Creates a fresh application list from the EWS list. It does not share the EWS instance.
        /// </summary>
        internal static BrametraStringList TranslateStringList(StringList stringList)
        {
            return new BrametraStringList(stringList);
        }

        internal static BrametraImportance TranslateImportance(Importance importance)
        {
            switch (importance)
            {
                case Importance.High:
                    return BrametraImportance.High;
                case Importance.Low:
                    return BrametraImportance.Low;
                case Importance.Normal:
                    return BrametraImportance.Normal;
                default:
                    throw new ArgumentException("Importance: " + importance.ToString());
            }
        }

        /// <summary>
        /// Exactly one of the two bodies is set, according to the body type. Any body type other
        /// than HTML or Text leaves both null.
        /// </summary>
        internal static BrametraMessageBody TranslateMessageBody(MessageBody messageBody)
        {
            string htmlBody = messageBody.BodyType == BodyType.HTML ? messageBody.Text : null;
            string textBody = messageBody.BodyType == BodyType.Text ? messageBody.Text : null;
            return new BrametraMessageBody(textBody, htmlBody);
        }

        /// <summary>
        /// Null maps to null. Unlisted values throw instead of being defaulted.
        /// </summary>
        internal static BrametraPhysicalAddressIndex? TranslatePhysicalAddressIndex(PhysicalAddressIndex? physicalAddressIndex)
        {
            if (physicalAddressIndex == null)
            {
                return null;
            }

            if (physicalAddressIndex.HasValue)
            {
                switch (physicalAddressIndex.Value)
                {
                    case PhysicalAddressIndex.None:
                        return BrametraPhysicalAddressIndex.None;
                    case PhysicalAddressIndex.Home:
                        return BrametraPhysicalAddressIndex.Home;
                    case PhysicalAddressIndex.Business:
                        return BrametraPhysicalAddressIndex.Business;
                    case PhysicalAddressIndex.Other:
                        return BrametraPhysicalAddressIndex.Other;
                }
            }

            throw new ArgumentException("PhysicalAddressIndex: " + physicalAddressIndex.ToString());
        }

        /// <summary>
        /// Inverse of the string mapping above. Any unrecognised string, including "None" and null,
        /// yields None. The case list must stay in step with the forward method for values to
        /// round-trip.
        /// </summary>
        internal static BrametraFileUnderId TranslateFileUnderId(string fileUnderIdEwsValue)
        {
            switch (fileUnderIdEwsValue)
            {
                case "LastCommaFirst":
                    return BrametraFileUnderId.SurnameCommaGivenName;
                case "FirstSpaceLast":
                    return BrametraFileUnderId.GivenNameSpaceSurname;
                case "Company":
                    return BrametraFileUnderId.Company;
                case "LastCommaFirstCompany":
                    return BrametraFileUnderId.SurnameCommaGivenNameCompany;
                case "CompanyLastFirst":
                    return BrametraFileUnderId.CompanySurnameGivenName;
                case "LastFirst":
                    return BrametraFileUnderId.SurnameGivenName;
                case "LastFirstCompany":
                    return BrametraFileUnderId.SurnameGivenNameCompany;
                case "CompanyLastCommaFirst":
                    return BrametraFileUnderId.CompanySurnameCommaGivenName;
                case "LastFirstSuffix":
                    return BrametraFileUnderId.SurnameGivenNameSuffix;
                case "LastSpaceFirstCompany":
                    return BrametraFileUnderId.SurnameSpaceGivenNameCompany;
                case "CompanyLastSpaceFirst":
                    return BrametraFileUnderId.CompanySurnameSpaceGivenName;
                case "LastSpaceFirst":
                    return BrametraFileUnderId.SurnameSpaceGivenName;
                case "DisplayName":
                    return BrametraFileUnderId.DisplayName;
                case "FirstName":
                    return BrametraFileUnderId.GivenName;
                case "LastFirstMiddleSuffix":
                    return BrametraFileUnderId.SurnameGivenNameMiddleSuffix;
                case "LastName":
                    return BrametraFileUnderId.Surname;
                case "Empty":
                    return BrametraFileUnderId.Empty;
                default:
                    return BrametraFileUnderId.None;
            }
        }

        /// <summary>
        /// Maps an extended property definition coming back from EWS to the application's schema.
        /// It matches either by property set GUID or by the EWS default property set enum, then by
        /// id. Definitions with neither a set nor a tag, and any set and id pair not listed, end in
        /// NotImplementedException, so a new extended property added to the constructor also needs
        /// a case here.
        /// </summary>
        internal static BrametraPropertyDefinition TranslateExtendedPropertyDefinition(ExtendedPropertyDefinition epd)
        {
            if (epd.PropertySetId.HasValue ||
                epd.PropertySet.HasValue)
            {
                // Only one id in this set is recognised. It has to agree with the id passed to the
                // UniqueId definition in the static constructor.
                if ((epd.PropertySetId.HasValue && epd.PropertySetId.Value == PSETID_BRAMETRA))
                {
                    if (epd.Id.HasValue)
                    {
                        switch (epd.Id.Value)
                        {
                            case 1: return BrametraItemSchema.UniqueId;
                        }
                    }
                }
                else if ((epd.PropertySetId.HasValue && epd.PropertySetId.Value == PSETID_Common) ||
                    (epd.PropertySet.HasValue && epd.PropertySet.Value == DefaultExtendedPropertySet.Common))
                {
                    if (epd.Id.HasValue)
                    {
                        // Id is an int, and the hex literals in the cases are above 0x7FFF. The
                        // cast keeps the comparison unsigned, so every id in the case list is
                        // compared as a non-negative value.
                        switch ((uint)epd.Id.Value)
                        {
                            case 0x8530: return BrametraItemSchema.FlagRequest;
                            case 0x85A4: return BrametraItemSchema.ToDoTitle;
                            case 0x85A0: return BrametraItemSchema.ToDoOrdinalDate;
                            case 0x85A1: return BrametraItemSchema.ToDoSubOrdinal;
                            case 0x8516: return BrametraItemSchema.CommonStart;
                            case 0x8517: return BrametraItemSchema.CommonEnd;
                        }
                    }
                }
                else if ((epd.PropertySetId.HasValue && epd.PropertySetId.Value == PSETID_Appointment) ||
                    (epd.PropertySet.HasValue && epd.PropertySet.Value == DefaultExtendedPropertySet.Appointment))
                {
                    if (epd.Id.HasValue)
                    {
                        switch ((uint)epd.Id.Value)
                        {
                            // These ids have to match the ItemProperty tags used for the
                            // appointment entries in the constructor. A mismatch makes reading
                            // back throw NotImplementedException.
                            case 0x8234: return BrametraAppointmentSchema.TimeZoneDescription;
                            case 0x8215: return BrametraAppointmentSchema.IsAllDayEvent;
                            case 0x8205: return BrametraAppointmentSchema.BusyStatus;
                            case 0x8208: return BrametraAppointmentSchema.Location;
                            case 0x8217: return BrametraAppointmentSchema.AppointmentStateFlags;
                            case 0x8223: return BrametraAppointmentSchema.Recurring;
                            case 0x8232: return BrametraAppointmentSchema.RecurrencePattern;
                            case 0x8231: return BrametraAppointmentSchema.RecurrenceType;
                            case 0x820D: return BrametraAppointmentSchema.Start;
                            case 0x820E: return BrametraAppointmentSchema.End;
                            case 0x8250: return BrametraMeetingResponseSchema.ProposedStart;
                            case 0x8251: return BrametraMeetingResponseSchema.ProposedEnd;
                            case 0x825E: return BrametraAppointmentSchema.StartTimeZone;
                            case 0x825F: return BrametraAppointmentSchema.EndTimeZone;
                            case 0x8224: return BrametraMeetingRequestSchema.IntendedBusyStatus;
                        }
                    }
                }
                else if ((epd.PropertySetId.HasValue && epd.PropertySetId.Value == PSETID_Meeting) ||
                    (epd.PropertySet.HasValue && epd.PropertySet.Value == DefaultExtendedPropertySet.Meeting))
                {
                    if (epd.Id.HasValue)
                    {
                        switch ((uint)epd.Id.Value)
                        {
                            case 0x0002: return BrametraMeetingMessageSchema.Where;
                            case 0x0005: return BrametraMeetingResponseSchema.IsRecurring;
                            case 0x0026: return BrametraMeetingRequestSchema.MeetingType;
                        }
                    }
                }
                else if ((epd.PropertySetId.HasValue && epd.PropertySetId.Value == PSETID_Task) ||
                    (epd.PropertySet.HasValue && epd.PropertySet.Value == DefaultExtendedPropertySet.Task))
                {
                    if (epd.Id.HasValue)
                    {
                        switch ((uint)epd.Id.Value)
                        {
                            case 0x811C: return BrametraItemSchema.TaskComplete;
                            case 0x8101: return BrametraItemSchema.TaskStatus;
                            case 0x8102: return BrametraItemSchema.PercentComplete;
                            case 0x8104: return BrametraItemSchema.TaskStartDate;
                            case 0x8105: return BrametraItemSchema.TaskDueDate;
                            case 0x810F: return BrametraItemSchema.TaskDateCompleted;
                            case 0x8518: return BrametraTaskSchema.TaskMode;
                            case 0x8103: return BrametraTaskSchema.IsTeamTask;
                        }
                    }
                }
                else if ((epd.PropertySetId.HasValue && epd.PropertySetId.Value == PSETID_Note))
                {
                    if (epd.Id.HasValue)
                    {
                        switch (epd.Id.Value)
                        {
                            case 0x8B00: return BrametraStickyNoteSchema.NoteColor;
                            case 0x8B02: return BrametraStickyNoteSchema.NoteWidth;
                            case 0x8B03: return BrametraStickyNoteSchema.NoteHeight;
                            case 0x8B04: return BrametraStickyNoteSchema.NoteX;
                            case 0x8B05: return BrametraStickyNoteSchema.NoteY;
                        }
                    }
                }
                else if ((epd.PropertySetId.HasValue && epd.PropertySetId.Value == PSETID_Log))
                {
                    if (epd.Id.HasValue)
                    {
                        switch ((uint)epd.Id.Value)
                        {
                            // These ids have to match the ItemProperty tags used for the activity
                            // log entries in the constructor.
                            case 0x8700: return BrametraActivitySchema.LogType;
                            case 0x8712: return BrametraActivitySchema.LogTypeDesc;
                            case 0x8706: return BrametraActivitySchema.LogStart;
                            case 0x8708: return BrametraActivitySchema.LogEnd;
                            case 0x8707: return BrametraActivitySchema.LogDuration;
                        }
                    }
                }
                else if ((epd.PropertySetId.HasValue && epd.PropertySetId.Value == PSETID_Address) ||
                    (epd.PropertySet.HasValue && epd.PropertySet.Value == DefaultExtendedPropertySet.Address))
                {
                    if (epd.Id.HasValue)
                    {
                        switch ((uint)epd.Id.Value)
                        {
                            case 0x8040: return BrametraContactSchema.BusinessCardDisplayDefinition;
                            case 0x8015: return BrametraContactSchema.HasPicture;
                            case 0x80d8: return BrametraContactSchema.FreeBusyLocation;

                            // These two ids have to equal the Tag() values used for FileUnder and
                            // FileUnderId in the constructor, or those properties will not map
                            // back.
                            case 0x8005: return BrametraContactSchema.FileUnder;
                            case 0x8006: return BrametraContactSchema.FileUnderId;

                            case 0x8080: return BrametraContactSchema.Email1DisplayName;
                            case 0x8082: return BrametraContactSchema.Email1AddressType;
                            case 0x8083: return BrametraContactSchema.Email1EmailAddress;
                            case 0x8084: return BrametraContactSchema.Email1OriginalDisplayName;
                            case 0x8085: return BrametraContactSchema.Email1OriginalEntryId;

                            case 0x8090: return BrametraContactSchema.Email2DisplayName;
                            case 0x8092: return BrametraContactSchema.Email2AddressType;
                            case 0x8093: return BrametraContactSchema.Email2EmailAddress;
                            case 0x8094: return BrametraContactSchema.Email2OriginalDisplayName;
                            case 0x8095: return BrametraContactSchema.Email2OriginalEntryId;

                            case 0x80A0: return BrametraContactSchema.Email3DisplayName;
                            case 0x80A2: return BrametraContactSchema.Email3AddressType;
                            case 0x80A3: return BrametraContactSchema.Email3EmailAddress;
                            case 0x80A4: return BrametraContactSchema.Email3OriginalDisplayName;
                            case 0x80A5: return BrametraContactSchema.Email3OriginalEntryId;

                            case 0x8062: return BrametraContactSchema.InstantMessagingAddress;

                            case 0x8045: return BrametraContactSchema.BusinessAddressStreet;
                            case 0x8046: return BrametraContactSchema.BusinessAddressCity;
                            case 0x8047: return BrametraContactSchema.BusinessAddressState;
                            case 0x8049: return BrametraContactSchema.BusinessAddressCountryOrRegion;
                            case 0x8048: return BrametraContactSchema.BusinessAddressPostalCode;

                            case 0x801B: return BrametraContactSchema.BusinessAddress;
                            case 0x801a: return BrametraContactSchema.HomeAddress;
                            case 0x801c: return BrametraContactSchema.OtherAddress;

                            // OneOffMembers is recognised when read back, but it has no forward
                            // entry in the constructor, so it cannot be requested through a
                            // property set.
                            case 0x8054: return BrametraContactGroupSchema.OneOffMembers;
                        }
                    }
                }
            }
            else if (epd.Tag.HasValue)
            {
                // These tags have to match the tag-only definitions registered in the constructor,
                // including those obtained from ItemProperty Tag() calls.
                switch (epd.Tag.Value)
                {
                    case 0x0E02: return BrametraItemSchema.DisplayBcc;
                    case 0x0E07: return BrametraItemSchema.ItemFlags;
                    case 0x007D: return BrametraItemSchema.TransportMessageHeaders;
                    case 0x1080: return BrametraItemSchema.IconIndex;
                    case 0x300B: return BrametraItemSchema.SearchKey;
                    case 0x65E2: return BrametraItemSchema.ChangeKey;
                    case 0x1090: return BrametraItemSchema.FlagStatus;
                    case 0x0E2B: return BrametraItemSchema.ToDoItemFlags;
                    case 0x1091: return BrametraItemSchema.FlagCompleteTime;
                    case 0x1095: return BrametraItemSchema.FollowupIcon;
                    case 0x0071: return BrametraEmailMessageSchema.ConversationIndex;
                    case 0x0070: return BrametraEmailMessageSchema.ConversationTopic;
                    case 0x3A45: return BrametraContactSchema.DisplayNamePrefix;
                    case 0x3A2E: return BrametraContactSchema.AssistantPhone;
                    case 0x3A24: return BrametraContactSchema.BusinessFax;
                    case 0x3A08: return BrametraContactSchema.BusinessPhone;
                    case 0x3A1B: return BrametraContactSchema.BusinessPhone2;
                    case 0x3A02: return BrametraContactSchema.Callback;
                    case 0x3A1E: return BrametraContactSchema.CarPhone;
                    case 0x3A57: return BrametraContactSchema.CompanyMainPhone;
                    case 0x3A25: return BrametraContactSchema.HomeFax;
                    case 0x3A09: return BrametraContactSchema.HomePhone;
                    case 0x3A2F: return BrametraContactSchema.HomePhone2;
                    case 0x3A2D: return BrametraContactSchema.Isdn;
                    case 0x3A1C: return BrametraContactSchema.MobilePhone;
                    case 0x3A23: return BrametraContactSchema.PrimaryFax;
                    case 0x3A1F: return BrametraContactSchema.OtherTelephone;
                    case 0x3A21: return BrametraContactSchema.Pager;
                    case 0x3A1A: return BrametraContactSchema.PrimaryPhone;
                    case 0x3A1D: return BrametraContactSchema.RadioPhone;
                    case 0x3A2C: return BrametraContactSchema.Telex;
                    case 0x3A4B: return BrametraContactSchema.TtyTddPhone;
                    case 0x3A5D: return BrametraContactSchema.HomeAddressStreet;
                    case 0x3A59: return BrametraContactSchema.HomeAddressCity;
                    case 0x3A5C: return BrametraContactSchema.HomeAddressState;
                    case 0x3A5A: return BrametraContactSchema.HomeAddressCountryOrRegion;
                    case 0x3A5B: return BrametraContactSchema.HomeAddressPostalCode;
                    case 0x3A63: return BrametraContactSchema.OtherAddressStreet;
                    case 0x3A5F: return BrametraContactSchema.OtherAddressCity;
                    case 0x3A62: return BrametraContactSchema.OtherAddressState;
                    case 0x3A60: return BrametraContactSchema.OtherAddressCountryOrRegion;
                    case 0x3A61: return BrametraContactSchema.OtherAddressPostalCode;
                }
            }
            // Reached for any definition that no branch above recognises, including a known set
            // paired with an unknown id.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Parses the EWS free/busy string form. Matching is exact and case-sensitive. Unknown
        /// strings and null return null rather than throwing, so callers must handle a missing
        /// status.
        /// </summary>
        internal static BrametraBusyStatus? TranslateBusyStatus(string busyStatus)
        {
            switch (busyStatus)
            {
                case "Free":
                    return BrametraBusyStatus.olFree;
                case "Tentative":
                    return BrametraBusyStatus.olTentative;
                case "Busy":
                    return BrametraBusyStatus.olBusy;
                case "OOF":
                    return BrametraBusyStatus.olOutOfOffice;
                case "WorkingElsewhere":
                    return BrametraBusyStatus.olWorkingElsewhere;
            }

            return null;
        }
    }
}
