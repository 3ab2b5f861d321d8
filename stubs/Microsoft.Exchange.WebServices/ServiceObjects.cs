// Stand-in for the service objects of the EWS Managed API (ServiceObject, Item and its kinds, Folder and its kinds).
using System;
using System.Collections.Generic;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// The properties loaded on, or assigned to, a service object. Schema properties are keyed by
    /// their schema singletons; extended properties sit in one ExtendedPropertyCollection under
    /// ServiceObjectSchema.ExtendedProperties.
    /// </summary>
    public sealed class PropertyBag
    {
        private readonly Dictionary<PropertyDefinition, object> properties_ = new Dictionary<PropertyDefinition, object>();

        public Dictionary<PropertyDefinition, object> Properties { get { return properties_; } }

        /// <summary>Properties a load asked for; one the server has no value for reads as its default.</summary>
        internal HashSet<PropertyDefinition> Requested { get; } = new HashSet<PropertyDefinition>();

        internal PropertyBag()
        {
        }
    }

    public abstract class ServiceObject
    {
        private readonly PropertyBag propertyBag_ = new PropertyBag();

        internal ExchangeService Service { get; set; }

        public PropertyBag PropertyBag { get { return propertyBag_; } }

        internal ServiceObject(ExchangeService service)
        {
            Service = service;
        }

        internal abstract bool IsNew { get; }

        public object this[PropertyDefinitionBase propertyDefinition]
        {
            get
            {
                object value;
                if (!TryGetValue(propertyDefinition, out value))
                {
                    throw new ServiceObjectPropertyException("You must load or assign this property before you can read its value.", propertyDefinition);
                }

                return value;
            }
        }

        public bool TryGetProperty<T>(PropertyDefinitionBase propertyDefinition, out T value)
        {
            object raw;
            if (TryGetValue(propertyDefinition, out raw) && raw is T)
            {
                value = (T)raw;
                return true;
            }

            value = default(T);
            return false;
        }

        private bool TryGetValue(PropertyDefinitionBase propertyDefinition, out object value)
        {
            ExtendedPropertyDefinition extended = propertyDefinition as ExtendedPropertyDefinition;
            if (extended != null)
            {
                object collection;
                if (propertyBag_.Properties.TryGetValue(ServiceObjectSchema.ExtendedProperties, out collection))
                {
                    return ((ExtendedPropertyCollection)collection).TryGetValue(extended, out value);
                }

                value = null;
                return false;
            }

            return propertyBag_.Properties.TryGetValue((PropertyDefinition)propertyDefinition, out value);
        }

        internal T GetValue<T>(PropertyDefinition propertyDefinition)
        {
            object value;
            if (propertyBag_.Properties.TryGetValue(propertyDefinition, out value))
            {
                return (T)value;
            }

            // Collections are created when they are first read, as the real service's objects do.
            if (typeof(T) == typeof(EmailAddressCollection) || typeof(T) == typeof(AttachmentCollection) ||
                typeof(T) == typeof(ExtendedPropertyCollection) || typeof(T) == typeof(StringList))
            {
                object created = typeof(T) == typeof(AttachmentCollection) ? new AttachmentCollection() { Owner = this as Item } : Activator.CreateInstance(typeof(T), true);
                propertyBag_.Properties[propertyDefinition] = created;
                return (T)created;
            }

            if (IsNew || propertyBag_.Requested.Contains(propertyDefinition))
            {
                return default(T);
            }

            throw new ServiceObjectPropertyException("You must load or assign this property before you can read its value.", propertyDefinition);
        }

        internal void SetValue(PropertyDefinition propertyDefinition, object value)
        {
            if (value == null)
            {
                propertyBag_.Properties.Remove(propertyDefinition);
            }
            else
            {
                propertyBag_.Properties[propertyDefinition] = value;
            }
        }

        internal ExtendedPropertyCollection ExtendedPropertiesInternal
        {
            get { return GetValue<ExtendedPropertyCollection>(ServiceObjectSchema.ExtendedProperties); }
        }

        public void SetExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition, object value)
        {
            if (extendedPropertyDefinition == null)
            {
                throw new ArgumentNullException("extendedPropertyDefinition");
            }

            ExtendedPropertiesInternal.SetExtendedProperty(extendedPropertyDefinition, value);
        }

        public bool RemoveExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition)
        {
            return ExtendedPropertiesInternal.RemoveExtendedProperty(extendedPropertyDefinition);
        }

        internal void ThrowIfNoService()
        {
            if (Service == null)
            {
                throw new ServiceLocalException("This service object doesn't have an ExchangeService object.");
            }
        }
    }

    public class Item : ServiceObject
    {
        public Item(ExchangeService service) : base(service)
        {
        }

        internal override bool IsNew { get { return Id == null; } }

        public ItemId Id
        {
            get
            {
                object value;
                return PropertyBag.Properties.TryGetValue(ItemSchema.Id, out value) ? (ItemId)value : null;
            }
        }

        public FolderId ParentFolderId { get { return GetValue<FolderId>(ItemSchema.ParentFolderId); } }

        public string ItemClass { get { return GetValue<string>(ItemSchema.ItemClass); } set { SetValue(ItemSchema.ItemClass, value); } }

        public string Subject { get { return GetValue<string>(ItemSchema.Subject); } set { SetValue(ItemSchema.Subject, value); } }

        public MessageBody Body { get { return GetValue<MessageBody>(ItemSchema.Body); } set { SetValue(ItemSchema.Body, value); } }

        public Sensitivity Sensitivity { get { return GetValue<Sensitivity>(ItemSchema.Sensitivity); } set { SetValue(ItemSchema.Sensitivity, value); } }

        public Importance Importance { get { return GetValue<Importance>(ItemSchema.Importance); } set { SetValue(ItemSchema.Importance, value); } }

        public StringList Categories { get { return GetValue<StringList>(ItemSchema.Categories); } set { SetValue(ItemSchema.Categories, value); } }

        public string Culture { get { return GetValue<string>(ItemSchema.Culture); } set { SetValue(ItemSchema.Culture, value); } }

        public string InReplyTo { get { return GetValue<string>(ItemSchema.InReplyTo); } set { SetValue(ItemSchema.InReplyTo, value); } }

        public bool IsReminderSet { get { return GetValue<bool>(ItemSchema.IsReminderSet); } set { SetValue(ItemSchema.IsReminderSet, value); } }

        public DateTime ReminderDueBy { get { return GetValue<DateTime>(ItemSchema.ReminderDueBy); } set { SetValue(ItemSchema.ReminderDueBy, value); } }

        public int ReminderMinutesBeforeStart { get { return GetValue<int>(ItemSchema.ReminderMinutesBeforeStart); } set { SetValue(ItemSchema.ReminderMinutesBeforeStart, value); } }

        public int Size { get { return GetValue<int>(ItemSchema.Size); } }

        public DateTime LastModifiedTime { get { return GetValue<DateTime>(ItemSchema.LastModifiedTime); } }

        public string LastModifiedName { get { return GetValue<string>(ItemSchema.LastModifiedName); } }

        public DateTime DateTimeCreated { get { return GetValue<DateTime>(ItemSchema.DateTimeCreated); } }

        public DateTime DateTimeReceived { get { return GetValue<DateTime>(ItemSchema.DateTimeReceived); } }

        public DateTime DateTimeSent { get { return GetValue<DateTime>(ItemSchema.DateTimeSent); } }

        public string DisplayTo { get { return GetValue<string>(ItemSchema.DisplayTo); } }

        public string DisplayCc { get { return GetValue<string>(ItemSchema.DisplayCc); } }

        public AttachmentCollection Attachments { get { return GetValue<AttachmentCollection>(ItemSchema.Attachments); } }

        /// <summary>
        /// Computed from the attachment count, unlike EWS, where HasAttachments is a property the
        /// server returns. Reading it here also creates an empty Attachments collection if none was
        /// loaded.
        /// </summary>
        public bool HasAttachments { get { return Attachments.Count > 0; } }

        public ExtendedPropertyCollection ExtendedProperties { get { return ExtendedPropertiesInternal; } }

        /// <summary>
        /// Creates the item in the given folder. Saving an item that already exists updates it.
        /// </summary>
        public void Save(FolderId parentFolderId)
        {
            ThrowIfNoService();
            // An item that already has an Id is updated here. In the EWS Managed API, Save on such
            // an item throws InvalidOperationException and Update must be called instead.
            if (IsNew)
            {
                Service.CreateItem(this, parentFolderId);
            }
            else
            {
                Service.UpdateItem(this);
            }
        }

        public void Save()
        {
            Save((FolderId)null);
        }

        /// <summary>
        /// The conflictResolutionMode argument is ignored in this stub. EWS sends it with the
        /// update request.
        /// </summary>
        public void Update(ConflictResolutionMode conflictResolutionMode)
        {
            ThrowIfNoService();
            Service.UpdateItem(this);
        }

        public void Delete(DeleteMode deleteMode)
        {
            ThrowIfNoService();
            Service.DeleteItem(Id, deleteMode);
        }

        public Item Move(FolderId destinationFolderId)
        {
            ThrowIfNoService();
            return Service.MoveOrCopyItem(Id, destinationFolderId, true);
        }

        public Item Copy(FolderId destinationFolderId)
        {
            ThrowIfNoService();
            return Service.MoveOrCopyItem(Id, destinationFolderId, false);
        }

        public static Item Bind(ExchangeService service, ItemId id)
        {
            return service.BindItem(id, null);
        }

        public static Item Bind(ExchangeService service, ItemId id, PropertySet propertySet)
        {
            return service.BindItem(id, propertySet);
        }

        internal virtual string DefaultItemClass { get { return "IPM.Note"; } }
    }

    public class EmailMessage : Item
    {
        public EmailMessage(ExchangeService service) : base(service)
        {
        }

        public EmailAddressCollection ToRecipients { get { return GetValue<EmailAddressCollection>(EmailMessageSchema.ToRecipients); } }

        public EmailAddressCollection CcRecipients { get { return GetValue<EmailAddressCollection>(EmailMessageSchema.CcRecipients); } }

        public EmailAddressCollection BccRecipients { get { return GetValue<EmailAddressCollection>(EmailMessageSchema.BccRecipients); } }

        public EmailAddress From { get { return GetValue<EmailAddress>(EmailMessageSchema.From); } set { SetValue(EmailMessageSchema.From, value); } }

        public EmailAddress Sender { get { return GetValue<EmailAddress>(EmailMessageSchema.Sender); } set { SetValue(EmailMessageSchema.Sender, value); } }

        public string InternetMessageId { get { return GetValue<string>(EmailMessageSchema.InternetMessageId); } set { SetValue(EmailMessageSchema.InternetMessageId, value); } }

        public string References { get { return GetValue<string>(EmailMessageSchema.References); } set { SetValue(EmailMessageSchema.References, value); } }

        public bool IsRead { get { return GetValue<bool>(EmailMessageSchema.IsRead); } set { SetValue(EmailMessageSchema.IsRead, value); } }

        public static new EmailMessage Bind(ExchangeService service, ItemId id)
        {
            // An item of another type fails here with InvalidCastException. The EWS Managed API
            // throws ServiceLocalException for that case.
            return (EmailMessage)service.BindItem(id, null);
        }
    }

    public class MeetingMessage : EmailMessage
    {
        internal MeetingMessage(ExchangeService service) : base(service)
        {
        }

        internal override string DefaultItemClass { get { return "IPM.Schedule.Meeting"; } }
    }

    public class MeetingRequest : MeetingMessage
    {
        public MeetingRequest(ExchangeService service) : base(service)
        {
        }

        internal override string DefaultItemClass { get { return "IPM.Schedule.Meeting.Request"; } }
    }

    public class MeetingResponse : MeetingMessage
    {
        public MeetingResponse(ExchangeService service) : base(service)
        {
        }

        internal override string DefaultItemClass { get { return "IPM.Schedule.Meeting.Resp.Pos"; } }
    }

    public class MeetingCancellation : MeetingMessage
    {
        public MeetingCancellation(ExchangeService service) : base(service)
        {
        }

        internal override string DefaultItemClass { get { return "IPM.Schedule.Meeting.Canceled"; } }
    }

    public class Appointment : Item
    {
        public Appointment(ExchangeService service) : base(service)
        {
        }

        internal override string DefaultItemClass { get { return "IPM.Appointment"; } }

        public DateTime Start { get { return GetValue<DateTime>(AppointmentSchema.Start); } set { SetValue(AppointmentSchema.Start, value); } }

        public DateTime End { get { return GetValue<DateTime>(AppointmentSchema.End); } set { SetValue(AppointmentSchema.End, value); } }

        public AppointmentType AppointmentType { get { return GetValue<AppointmentType>(AppointmentSchema.AppointmentType); } }

        public TimeSpan Duration { get { return GetValue<TimeSpan>(AppointmentSchema.Duration); } }

        public OccurrenceInfoCollection ModifiedOccurrences { get { return GetValue<OccurrenceInfoCollection>(AppointmentSchema.ModifiedOccurrences); } }

        public DeletedOccurrenceInfoCollection DeletedOccurrences { get { return GetValue<DeletedOccurrenceInfoCollection>(AppointmentSchema.DeletedOccurrences); } }

        public bool IsOnlineMeeting { get { return GetValue<bool>(AppointmentSchema.IsOnlineMeeting); } set { SetValue(AppointmentSchema.IsOnlineMeeting, value); } }

        public bool IsResponseRequested { get { return GetValue<bool>(AppointmentSchema.IsResponseRequested); } set { SetValue(AppointmentSchema.IsResponseRequested, value); } }

        public bool AllowNewTimeProposal { get { return GetValue<bool>(AppointmentSchema.AllowNewTimeProposal); } set { SetValue(AppointmentSchema.AllowNewTimeProposal, value); } }

        public int ConferenceType { get { return GetValue<int>(AppointmentSchema.ConferenceType); } set { SetValue(AppointmentSchema.ConferenceType, value); } }

        public string MeetingWorkspaceUrl { get { return GetValue<string>(AppointmentSchema.MeetingWorkspaceUrl); } set { SetValue(AppointmentSchema.MeetingWorkspaceUrl, value); } }

        public string NetShowUrl { get { return GetValue<string>(AppointmentSchema.NetShowUrl); } set { SetValue(AppointmentSchema.NetShowUrl, value); } }

        public int AppointmentSequenceNumber { get { return GetValue<int>(AppointmentSchema.AppointmentSequenceNumber); } }

        public int AdjacentMeetingCount { get { return GetValue<int>(AppointmentSchema.AdjacentMeetingCount); } }

        public int ConflictingMeetingCount { get { return GetValue<int>(AppointmentSchema.ConflictingMeetingCount); } }

        /// <summary>
        /// The sendInvitationsMode argument is ignored in this stub. EWS sends it with the create
        /// request, so whether invitations go out is not reproduced.
        /// </summary>
        public void Save(FolderId destinationFolderId, SendInvitationsMode sendInvitationsMode)
        {
            Save(destinationFolderId);
        }

        public void Save(SendInvitationsMode sendInvitationsMode)
        {
            Save();
        }

        /// <summary>
        /// Both mode arguments are ignored in this stub. EWS sends them with the update request.
        /// </summary>
        public void Update(ConflictResolutionMode conflictResolutionMode, SendInvitationsOrCancellationsMode sendInvitationsOrCancellationsMode)
        {
            Update(conflictResolutionMode);
        }
    }

    public class Contact : Item
    {
        public Contact(ExchangeService service) : base(service)
        {
        }

        internal override string DefaultItemClass { get { return "IPM.Contact"; } }

        public string DisplayName { get { return GetValue<string>(ContactSchema.DisplayName); } set { SetValue(ContactSchema.DisplayName, value); } }
        public string AssistantName { get { return GetValue<string>(ContactSchema.AssistantName); } set { SetValue(ContactSchema.AssistantName, value); } }
        public DateTime? Birthday { get { return GetValue<DateTime?>(ContactSchema.Birthday); } set { SetValue(ContactSchema.Birthday, value); } }
        public string BusinessHomePage { get { return GetValue<string>(ContactSchema.BusinessHomePage); } set { SetValue(ContactSchema.BusinessHomePage, value); } }
        public StringList Children { get { return GetValue<StringList>(ContactSchema.Children); } set { SetValue(ContactSchema.Children, value); } }
        public StringList Companies { get { return GetValue<StringList>(ContactSchema.Companies); } set { SetValue(ContactSchema.Companies, value); } }
        public string CompanyName { get { return GetValue<string>(ContactSchema.CompanyName); } set { SetValue(ContactSchema.CompanyName, value); } }
        public string Department { get { return GetValue<string>(ContactSchema.Department); } set { SetValue(ContactSchema.Department, value); } }
        public string Generation { get { return GetValue<string>(ContactSchema.Generation); } set { SetValue(ContactSchema.Generation, value); } }
        public string GivenName { get { return GetValue<string>(ContactSchema.GivenName); } set { SetValue(ContactSchema.GivenName, value); } }
        public string Initials { get { return GetValue<string>(ContactSchema.Initials); } set { SetValue(ContactSchema.Initials, value); } }
        public string JobTitle { get { return GetValue<string>(ContactSchema.JobTitle); } set { SetValue(ContactSchema.JobTitle, value); } }
        public string Manager { get { return GetValue<string>(ContactSchema.Manager); } set { SetValue(ContactSchema.Manager, value); } }
        public string MiddleName { get { return GetValue<string>(ContactSchema.MiddleName); } set { SetValue(ContactSchema.MiddleName, value); } }
        public string Mileage { get { return GetValue<string>(ContactSchema.Mileage); } set { SetValue(ContactSchema.Mileage, value); } }
        public string NickName { get { return GetValue<string>(ContactSchema.NickName); } set { SetValue(ContactSchema.NickName, value); } }
        public string OfficeLocation { get { return GetValue<string>(ContactSchema.OfficeLocation); } set { SetValue(ContactSchema.OfficeLocation, value); } }
        public PhysicalAddressIndex PostalAddressIndex { get { return GetValue<PhysicalAddressIndex>(ContactSchema.PostalAddressIndex); } set { SetValue(ContactSchema.PostalAddressIndex, value); } }
        public string Profession { get { return GetValue<string>(ContactSchema.Profession); } set { SetValue(ContactSchema.Profession, value); } }
        public string SpouseName { get { return GetValue<string>(ContactSchema.SpouseName); } set { SetValue(ContactSchema.SpouseName, value); } }
        public string Surname { get { return GetValue<string>(ContactSchema.Surname); } set { SetValue(ContactSchema.Surname, value); } }
        public DateTime? WeddingAnniversary { get { return GetValue<DateTime?>(ContactSchema.WeddingAnniversary); } set { SetValue(ContactSchema.WeddingAnniversary, value); } }
    }

    public class ContactGroup : Item
    {
        public ContactGroup(ExchangeService service) : base(service)
        {
        }

        internal override string DefaultItemClass { get { return "IPM.DistList"; } }

        public string DisplayName { get { return GetValue<string>(ContactSchema.DisplayName); } set { SetValue(ContactSchema.DisplayName, value); } }
    }

    public class Task : Item
    {
        public Task(ExchangeService service) : base(service)
        {
        }

        internal override string DefaultItemClass { get { return "IPM.Task"; } }

        public int? ActualWork { get { return GetValue<int?>(TaskSchema.ActualWork); } set { SetValue(TaskSchema.ActualWork, value); } }
        public string BillingInformation { get { return GetValue<string>(TaskSchema.BillingInformation); } set { SetValue(TaskSchema.BillingInformation, value); } }
        public int ChangeCount { get { return GetValue<int>(TaskSchema.ChangeCount); } }
        public StringList Companies { get { return GetValue<StringList>(TaskSchema.Companies); } set { SetValue(TaskSchema.Companies, value); } }
        public bool IsRecurring { get { return GetValue<bool>(TaskSchema.IsRecurring); } }
        public string Mileage { get { return GetValue<string>(TaskSchema.Mileage); } set { SetValue(TaskSchema.Mileage, value); } }
        public string Owner { get { return GetValue<string>(TaskSchema.Owner); } }
        public int? TotalWork { get { return GetValue<int?>(TaskSchema.TotalWork); } set { SetValue(TaskSchema.TotalWork, value); } }
        public TaskStatus Status { get { return GetValue<TaskStatus>(TaskSchema.Status); } set { SetValue(TaskSchema.Status, value); } }
        public TaskMode Mode { get { return GetValue<TaskMode>(TaskSchema.Mode); } }
    }

    public class Folder : ServiceObject
    {
        public Folder(ExchangeService service) : base(service)
        {
        }

        internal override bool IsNew { get { return Id == null; } }

        internal virtual string DefaultFolderClass { get { return null; } }

        public FolderId Id
        {
            get
            {
                object value;
                return PropertyBag.Properties.TryGetValue(FolderSchema.Id, out value) ? (FolderId)value : null;
            }
        }

        public FolderId ParentFolderId { get { return GetValue<FolderId>(FolderSchema.ParentFolderId); } }

        public string DisplayName { get { return GetValue<string>(FolderSchema.DisplayName); } set { SetValue(FolderSchema.DisplayName, value); } }

        public string FolderClass { get { return GetValue<string>(FolderSchema.FolderClass); } set { SetValue(FolderSchema.FolderClass, value); } }

        public int ChildFolderCount { get { return GetValue<int>(FolderSchema.ChildFolderCount); } }

        public int TotalCount { get { return GetValue<int>(FolderSchema.TotalCount); } }

        public int UnreadCount { get { return GetValue<int>(FolderSchema.UnreadCount); } }

        public WellKnownFolderName? WellKnownFolderName
        {
            get
            {
                object value;
                return PropertyBag.Properties.TryGetValue(FolderSchema.WellKnownFolderName, out value) ? (WellKnownFolderName?)value : null;
            }
        }

        public ExtendedPropertyCollection ExtendedProperties { get { return ExtendedPropertiesInternal; } }

        public static Folder Bind(ExchangeService service, FolderId id)
        {
            return service.BindFolder(id, null);
        }

        public static Folder Bind(ExchangeService service, FolderId id, PropertySet propertySet)
        {
            return service.BindFolder(id, propertySet);
        }

        public static Folder Bind(ExchangeService service, WellKnownFolderName name)
        {
            return service.BindFolder(new FolderId(name), null);
        }

        public void Save(FolderId parentFolderId)
        {
            ThrowIfNoService();
            // This always creates, even when the folder already has an Id. In the EWS Managed API,
            // Save on such a folder throws InvalidOperationException.
            Service.CreateFolder(this, parentFolderId);
        }

        public void Save(WellKnownFolderName parentFolderName)
        {
            Save(new FolderId(parentFolderName));
        }

        public void Update()
        {
            ThrowIfNoService();
            Service.UpdateFolder(this);
        }

        public void Delete(DeleteMode deleteMode)
        {
            ThrowIfNoService();
            Service.DeleteFolder(Id, deleteMode);
        }

        public Folder Copy(FolderId destinationFolderId)
        {
            ThrowIfNoService();
            return Service.MoveOrCopyFolder(Id, destinationFolderId, false);
        }

        public Folder Move(FolderId destinationFolderId)
        {
            ThrowIfNoService();
            return Service.MoveOrCopyFolder(Id, destinationFolderId, true);
        }

        public FindItemsResults<Item> FindItems(ItemView view)
        {
            ThrowIfNoService();
            return Service.FindItems(Id, view);
        }

        public FindFoldersResults FindFolders(FolderView view)
        {
            ThrowIfNoService();
            return Service.FindFolders(Id, view);
        }
    }

    public class CalendarFolder : Folder
    {
        public CalendarFolder(ExchangeService service) : base(service)
        {
        }

        internal override string DefaultFolderClass { get { return "IPF.Appointment"; } }

        public static new CalendarFolder Bind(ExchangeService service, FolderId id, PropertySet propertySet)
        {
            Folder folder = service.BindFolder(id, propertySet);
            CalendarFolder calendarFolder = folder as CalendarFolder;
            if (calendarFolder == null)
            {
                throw new ServiceLocalException(string.Format("The folder type returned by the service ({0}) isn't compatible with the requested folder type ({1}).", folder.GetType().Name, typeof(CalendarFolder).Name));
            }

            return calendarFolder;
        }

        public static new CalendarFolder Bind(ExchangeService service, FolderId id)
        {
            return Bind(service, id, null);
        }

        public FindItemsResults<Appointment> FindAppointments(CalendarView view)
        {
            ThrowIfNoService();
            return Service.FindAppointments(Id, view);
        }
    }

    public class ContactsFolder : Folder
    {
        public ContactsFolder(ExchangeService service) : base(service)
        {
        }

        internal override string DefaultFolderClass { get { return "IPF.Contact"; } }
    }

    public class TasksFolder : Folder
    {
        public TasksFolder(ExchangeService service) : base(service)
        {
        }

        internal override string DefaultFolderClass { get { return "IPF.Task"; } }
    }
}
