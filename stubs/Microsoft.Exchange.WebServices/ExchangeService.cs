// Stand-in for ExchangeService of the EWS Managed API, answering every call from the JSON store (StandInStore.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public sealed class ExchangeService
    {
        public Uri Url { get; set; }

        public ExchangeCredentials Credentials { get; set; }

        public ExchangeVersion RequestedServerVersion { get; private set; }

        public TimeZoneInfo TimeZone { get; private set; }

        public int Timeout { get; set; }

        public IWebProxy WebProxy { get; set; }

        public ITraceListener TraceListener { get; set; }

        public TraceFlags TraceFlags { get; set; }

        public bool TraceEnabled { get; set; }

        public string UserAgent { get; set; }

        public ExchangeService() : this(ExchangeVersion.Exchange2013_SP1)
        {
        }

        public ExchangeService(ExchangeVersion requestedServerVersion) : this(requestedServerVersion, TimeZoneInfo.Local)
        {
        }

        public ExchangeService(ExchangeVersion requestedServerVersion, TimeZoneInfo timeZone)
        {
            RequestedServerVersion = requestedServerVersion;
            TimeZone = timeZone;
            Timeout = 100000;
        }

        #region Session

        /// <summary>
        /// What one request works with: the store behind Url and the login's mailbox address (null
        /// for a token login).
        /// </summary>
        private sealed class Session
        {
            internal StandInStore Store;
            internal string Login;
            internal Dictionary<string, MailboxEntry> Mailboxes = new Dictionary<string, MailboxEntry>(StringComparer.OrdinalIgnoreCase);
            internal Dictionary<string, List<FolderRecord>> Folders = new Dictionary<string, List<FolderRecord>>(StringComparer.OrdinalIgnoreCase);
            internal Dictionary<string, Dictionary<string, int[]>> Counts = new Dictionary<string, Dictionary<string, int[]>>(StringComparer.OrdinalIgnoreCase);

            internal MailboxEntry Mailbox(string smtp)
            {
                MailboxEntry entry;
                if (smtp == null || !Mailboxes.TryGetValue(smtp, out entry))
                {
                    entry = Store.GetMailbox(smtp);
                    Mailboxes[entry.Smtp] = entry;
                }

                return entry;
            }

            internal List<FolderRecord> FoldersOf(MailboxEntry mailbox)
            {
                List<FolderRecord> folders;
                if (!Folders.TryGetValue(mailbox.Smtp, out folders))
                {
                    folders = Store.ReadFolders(mailbox);
                    Folders[mailbox.Smtp] = folders;
                }

                return folders;
            }

            internal void SaveFolders(MailboxEntry mailbox)
            {
                Store.WriteFolders(mailbox, FoldersOf(mailbox));
                Counts.Remove(mailbox.Smtp);
            }

            /// <summary>
            /// Total and unread item counts per folder id.
            /// </summary>
            internal int[] CountsOf(MailboxEntry mailbox, string folderId)
            {
                Dictionary<string, int[]> counts;
                if (!Counts.TryGetValue(mailbox.Smtp, out counts))
                {
                    counts = new Dictionary<string, int[]>();
                    foreach (ItemRecord record in Store.ReadItems(mailbox))
                    {
                        int[] c;
                        if (!counts.TryGetValue(record.FolderId ?? "", out c))
                        {
                            c = new int[2];
                            counts[record.FolderId ?? ""] = c;
                        }

                        c[0]++;
                        JToken isRead = record.Props["message:IsRead"];
                        if (isRead != null && isRead.Type == JTokenType.Boolean && !(bool)isRead)
                        {
                            c[1]++;
                        }
                    }

                    Counts[mailbox.Smtp] = counts;
                }

                int[] result;
                return counts.TryGetValue(folderId, out result) ? result : new int[2];
            }
        }

        private T Execute<T>(Func<Session, T> action)
        {
            StandInStore store = StandInStore.Resolve(Url);
            lock (store.Sync)
            {
                Session session = new Session { Store = store, Login = Authenticate(store) };
                return action(session);
            }
        }

        private static ServiceRequestException Unauthorized()
        {
            return new ServiceRequestException("The request failed. The remote server returned an error: (401) Unauthorized.",
                new WebException("The remote server returned an error: (401) Unauthorized.", WebExceptionStatus.ProtocolError));
        }

        /// <summary>
        /// Checks the credentials against mailboxes.json and returns the login's address.
        /// </summary>
        private string Authenticate(StandInStore store)
        {
            OAuthCredentials token = Credentials as OAuthCredentials;
            if (token != null)
            {
                if (string.IsNullOrEmpty(token.Token))
                {
                    throw Unauthorized();
                }

                return null;
            }

            WebCredentials web = Credentials as WebCredentials;
            if (web == null || string.IsNullOrEmpty(web.Username))
            {
                throw Unauthorized();
            }

            string login = web.Username;
            if (login.Contains("\\"))
            {
                login = login.Substring(login.IndexOf('\\') + 1);
            }

            MailboxEntry entry = store.FindMailbox(login);
            if (entry == null)
            {
                if (!store.Settings.AutoCreateMailboxes || !login.Contains("@"))
                {
                    throw Unauthorized();
                }

                entry = store.GetMailbox(login);
            }
            else if (!string.IsNullOrEmpty(entry.Password) && entry.Password != web.Password)
            {
                throw Unauthorized();
            }

            return entry.Smtp;
        }

        private static ServiceResponseException Error(ServiceError code, string message)
        {
            if (code == ServiceError.ErrorServerBusy)
            {
                return new ServerBusyException(new ServiceResponse(code, message));
            }

            return new ServiceResponseException(new ServiceResponse(code, message));
        }

        #endregion

        #region Folder resolution

        private sealed class FolderRef
        {
            internal MailboxEntry Mailbox;
            internal FolderRecord Record;
        }

        private FolderRef ResolveFolder(Session session, FolderId folderId)
        {
            if (folderId == null)
            {
                throw new ArgumentNullException("folderId");
            }

            MailboxEntry mailbox;
            FolderRecord record;
            if (folderId.FolderName.HasValue)
            {
                string smtp = folderId.FolderName == WellKnownFolderName.PublicFoldersRoot ? StandInStore.PublicFolders
                    : folderId.Mailbox != null && !string.IsNullOrEmpty(folderId.Mailbox.Address) ? folderId.Mailbox.Address : session.Login;
                mailbox = session.Mailbox(smtp);
                string name = folderId.FolderName.Value.ToString();
                record = session.FoldersOf(mailbox).FirstOrDefault(f => f.WellKnown == name);
            }
            else
            {
                string[] parts = StandInStore.ParseId(folderId.UniqueId, "F", 3);
                if (parts == null)
                {
                    throw Error(ServiceError.ErrorInvalidIdMalformed, "Id is malformed.");
                }

                mailbox = session.Mailbox(parts[1]);
                record = session.FoldersOf(mailbox).FirstOrDefault(f => f.Id == parts[2]);
            }

            if (record == null)
            {
                throw Error(ServiceError.ErrorFolderNotFound, StandInStore.FolderNotFoundMessage);
            }

            return new FolderRef { Mailbox = mailbox, Record = record };
        }

        private static FolderId MakeFolderId(MailboxEntry mailbox, FolderRecord record)
        {
            return new FolderId(StandInStore.MakeId("F", mailbox.Smtp, record.Id));
        }

        private static ItemId MakeItemId(MailboxEntry mailbox, ItemRecord record)
        {
            return new ItemId(StandInStore.MakeId("I", mailbox.Smtp, record.Id));
        }

        private static IEnumerable<FolderRecord> Children(List<FolderRecord> folders, FolderRecord parent)
        {
            return folders.Where(f => f.ParentId == parent.Id);
        }

        private static IEnumerable<FolderRecord> Descendants(List<FolderRecord> folders, FolderRecord parent)
        {
            foreach (FolderRecord child in Children(folders, parent).ToList())
            {
                yield return child;
                foreach (FolderRecord descendant in Descendants(folders, child))
                {
                    yield return descendant;
                }
            }
        }

        private static readonly PropertyDefinition[] folderFirstClass_ =
        {
            FolderSchema.DisplayName, FolderSchema.FolderClass, FolderSchema.ParentFolderId, FolderSchema.ChildFolderCount,
            FolderSchema.TotalCount, FolderSchema.UnreadCount, FolderSchema.WellKnownFolderName
        };

        private object FolderValue(Session session, MailboxEntry mailbox, FolderRecord record, PropertyDefinitionBase property)
        {
            if (property == FolderSchema.DisplayName) return record.DisplayName;
            if (property == FolderSchema.FolderClass) return record.FolderClass;
            if (property == FolderSchema.ChildFolderCount) return Children(session.FoldersOf(mailbox), record).Count();
            if (property == FolderSchema.TotalCount) return session.CountsOf(mailbox, record.Id)[0];
            if (property == FolderSchema.UnreadCount) return session.CountsOf(mailbox, record.Id)[1];
            if (property == FolderSchema.ParentFolderId)
            {
                FolderRecord parent = session.FoldersOf(mailbox).FirstOrDefault(f => f.Id == record.ParentId);
                return parent == null ? null : MakeFolderId(mailbox, parent);
            }

            if (property == FolderSchema.WellKnownFolderName)
            {
                return record.WellKnown == null ? null : (object)(WellKnownFolderName)Enum.Parse(typeof(WellKnownFolderName), record.WellKnown);
            }

            return null;
        }

        private Folder MakeFolder(Session session, MailboxEntry mailbox, FolderRecord record, PropertySet propertySet)
        {
            Folder folder;
            switch (record.FolderClass ?? "")
            {
                case "IPF.Appointment": folder = new CalendarFolder(this); break;
                case "IPF.Task": folder = new TasksFolder(this); break;
                case "IPF.Contact": folder = new ContactsFolder(this); break;
                default: folder = new Folder(this); break;
            }

            folder.PropertyBag.Properties[FolderSchema.Id] = MakeFolderId(mailbox, record);
            IEnumerable<PropertyDefinitionBase> properties = propertySet == null || propertySet.BasePropertySet == BasePropertySet.FirstClassProperties
                ? folderFirstClass_.Cast<PropertyDefinitionBase>() : Enumerable.Empty<PropertyDefinitionBase>();
            if (propertySet != null)
            {
                properties = properties.Concat(propertySet);
            }

            foreach (PropertyDefinitionBase property in properties)
            {
                PropertyDefinition schemaProperty = property as PropertyDefinition;
                if (schemaProperty == null)
                {
                    continue;
                }

                folder.PropertyBag.Requested.Add(schemaProperty);
                object value = FolderValue(session, mailbox, record, schemaProperty);
                if (value != null)
                {
                    folder.PropertyBag.Properties[schemaProperty] = value;
                }
            }

            return folder;
        }

        #endregion

        #region Item materialisation

        private static readonly Dictionary<int, PropertyDefinition> tagAliases_ = new Dictionary<int, PropertyDefinition>
        {
            { 0x001A, ItemSchema.ItemClass },
            { 0x0037, ItemSchema.Subject },
            { 0x0039, ItemSchema.DateTimeSent },
            { 0x0E06, ItemSchema.DateTimeReceived },
            { 0x0E08, ItemSchema.Size },
            { 0x3007, ItemSchema.DateTimeCreated },
            { 0x3008, ItemSchema.LastModifiedTime },
        };

        // Appointment named properties (PSETID_Appointment) that the server keeps as schema properties.
        private static readonly Guid appointmentPropertySet_ = new Guid("00062002-0000-0000-C000-000000000046");

        private static readonly Dictionary<int, PropertyDefinition> appointmentAliases_ = new Dictionary<int, PropertyDefinition>
        {
            { 0x820D, AppointmentSchema.Start },
            { 0x820E, AppointmentSchema.End },
        };

        private static Item CreateItemObject(ExchangeService service, string kind, string itemClass)
        {
            switch (kind)
            {
                case "EmailMessage": return new EmailMessage(service);
                case "MeetingRequest": return new MeetingRequest(service);
                case "MeetingResponse": return new MeetingResponse(service);
                case "MeetingCancellation": return new MeetingCancellation(service);
                case "Appointment": return new Appointment(service);
                case "Contact": return new Contact(service);
                case "ContactGroup": return new ContactGroup(service);
                case "Task": return new Task(service);
                case "Item": return new Item(service);
            }

            string c = itemClass ?? "IPM.Note";
            if (c.StartsWith("IPM.Appointment", StringComparison.OrdinalIgnoreCase)) return new Appointment(service);
            if (c.Equals("IPM.Contact", StringComparison.OrdinalIgnoreCase)) return new Contact(service);
            if (c.Equals("IPM.DistList", StringComparison.OrdinalIgnoreCase)) return new ContactGroup(service);
            if (c.StartsWith("IPM.Task", StringComparison.OrdinalIgnoreCase)) return new Task(service);
            if (c.StartsWith("IPM.Schedule.Meeting.Request", StringComparison.OrdinalIgnoreCase)) return new MeetingRequest(service);
            if (c.StartsWith("IPM.Schedule.Meeting.Resp", StringComparison.OrdinalIgnoreCase)) return new MeetingResponse(service);
            if (c.StartsWith("IPM.Schedule.Meeting.Canceled", StringComparison.OrdinalIgnoreCase)) return new MeetingCancellation(service);
            if (c.StartsWith("IPM", StringComparison.OrdinalIgnoreCase)) return new EmailMessage(service);
            return new Item(service);
        }

        /// <summary>
        /// The value of a schema property of a stored item: stored, or worked out as the server
        /// would (dates, size, display lists, attachment list); null when the item has none.
        /// </summary>
        private static object SchemaValue(MailboxEntry mailbox, ItemRecord record, Item shape, PropertyDefinition property, string parentPath)
        {
            JToken stored = record.Props[property.Uri];
            if (stored != null && stored.Type != JTokenType.Null)
            {
                return ValueCodec.Decode(stored, property.Type);
            }

            if (property == ItemSchema.Id) return MakeItemId(mailbox, record);
            if (property == ItemSchema.ItemClass) return record.ItemClass;
            if (property == ItemSchema.Size) return record.Size;
            if (property == ItemSchema.LastModifiedTime) return record.LastModified;
            if (property == ItemSchema.DateTimeCreated) return AliasValue(record, 0x3007) ?? record.Created;
            if (property == ItemSchema.DateTimeReceived) return AliasValue(record, 0x0E06) ?? record.Created;
            if (property == ItemSchema.DateTimeSent) return AliasValue(record, 0x0039);
            if (property == ItemSchema.Subject) return AliasValue(record, 0x0037);
            if (property == ItemSchema.Importance) return Importance.Normal;
            if (property == ItemSchema.Sensitivity) return Sensitivity.Normal;
            if (property == ItemSchema.ParentFolderId && record.FolderId != null) return new FolderId(StandInStore.MakeId("F", mailbox.Smtp, record.FolderId));
            if (property == ItemSchema.DisplayTo) return DisplayList(record, EmailMessageSchema.ToRecipients);
            if (property == ItemSchema.DisplayCc) return DisplayList(record, EmailMessageSchema.CcRecipients);
            if (property == ItemSchema.Attachments)
            {
                AttachmentCollection attachments = new AttachmentCollection() { Owner = shape };
                foreach (AttachmentRecord attachment in record.Attachments)
                {
                    attachments.InternalAdd(MakeAttachment(null, mailbox, attachment, (parentPath == "" ? record.Id + "/" : parentPath) + attachment.Id, false));
                }

                return attachments;
            }

            if (shape is Appointment)
            {
                if (property == AppointmentSchema.AppointmentType) return AppointmentType.Single;
                if (property == AppointmentSchema.Duration)
                {
                    JToken start = record.Props[AppointmentSchema.Start.Uri];
                    JToken end = record.Props[AppointmentSchema.End.Uri];
                    if (start != null && end != null)
                    {
                        return ValueCodec.ParseDate(end) - ValueCodec.ParseDate(start);
                    }
                }
            }

            return null;
        }

        private static object AliasValue(ItemRecord record, int tag)
        {
            ExtRecord ext = record.Ext.FirstOrDefault(e => e.Tag == tag && e.SetId == null);
            if (ext == null || ext.V == null || ext.V.Type == JTokenType.Null)
            {
                return null;
            }

            MapiPropertyType mapiType = (MapiPropertyType)Enum.Parse(typeof(MapiPropertyType), ext.Type, true);
            return ValueCodec.Decode(ext.V, ValueCodec.TypeOf(mapiType));
        }

        private static string DisplayList(ItemRecord record, PropertyDefinition recipients)
        {
            JToken stored = record.Props[recipients.Uri];
            if (stored == null || stored.Type != JTokenType.Array)
            {
                return null;
            }

            EmailAddressCollection collection = (EmailAddressCollection)ValueCodec.Decode(stored, typeof(EmailAddressCollection));
            return string.Join("; ", collection.Select(a => string.IsNullOrEmpty(a.Name) ? a.Address : a.Name));
        }

        private static bool TryExtendedValue(MailboxEntry mailbox, ItemRecord record, ExtendedPropertyDefinition definition, out object value)
        {
            value = null;
            foreach (ExtRecord ext in record.Ext)
            {
                if (ToDefinition(ext).Equals(definition))
                {
                    value = ValueCodec.Decode(ext.V, ValueCodec.TypeOf(definition.MapiType));
                    return value != null;
                }
            }

            // Tagged properties that the server keeps as schema properties.
            if (definition.Tag.HasValue && !definition.SetGuid.HasValue)
            {
                JToken body = record.Props[ItemSchema.Body.Uri];
                MessageBody messageBody = body == null ? null : (MessageBody)ValueCodec.Decode(body, typeof(MessageBody));
                switch (definition.Tag.Value)
                {
                    case 0x1000:
                        value = messageBody != null && messageBody.BodyType == BodyType.Text ? messageBody.Text : null;
                        break;
                    case 0x1013:
                        value = messageBody != null && messageBody.BodyType == BodyType.HTML && messageBody.Text != null ? Encoding.UTF8.GetBytes(messageBody.Text) : null;
                        break;
                    case 0x1016:
                        value = messageBody == null ? null : (object)(messageBody.BodyType == BodyType.HTML ? 3 : 1);
                        break;
                    default:
                        PropertyDefinition alias;
                        if (tagAliases_.TryGetValue(definition.Tag.Value, out alias))
                        {
                            object schemaValue = SchemaValue(mailbox, record, null, alias, "");
                            value = schemaValue == null ? null : ValueCodec.Coerce(schemaValue, definition.MapiType);
                        }
                        break;
                }

                if (value != null && !ValueCodec.TypeOf(definition.MapiType).IsInstanceOfType(value))
                {
                    value = null;
                }
            }

            PropertyDefinition appointmentAlias;
            if (definition.Id.HasValue && definition.SetGuid == appointmentPropertySet_ && appointmentAliases_.TryGetValue(definition.Id.Value, out appointmentAlias))
            {
                value = SchemaValue(mailbox, record, null, appointmentAlias, "");
            }

            return value != null;
        }

        internal static ExtendedPropertyDefinition ToDefinition(ExtRecord ext)
        {
            MapiPropertyType mapiType = (MapiPropertyType)Enum.Parse(typeof(MapiPropertyType), ext.Type, true);
            if (ext.Tag.HasValue)
            {
                return new ExtendedPropertyDefinition(ext.Tag.Value, mapiType);
            }

            return new ExtendedPropertyDefinition(null, new Guid(ext.SetId), null, ext.Id, ext.Name, mapiType);
        }

        /// <summary>
        /// Builds the item with Id and the requested properties; FirstClassProperties adds every
        /// schema property the item has. Extended properties come only when asked for.
        /// </summary>
        private Item MakeItem(MailboxEntry mailbox, ItemRecord record, PropertySet propertySet, string parentPath)
        {
            Item item = CreateItemObject(this, record.Kind, record.ItemClass);
            if (parentPath == "")
            {
                item.PropertyBag.Properties[ItemSchema.Id] = MakeItemId(mailbox, record);
            }

            List<PropertyDefinitionBase> properties = new List<PropertyDefinitionBase>();
            if (propertySet == null || propertySet.BasePropertySet == BasePropertySet.FirstClassProperties)
            {
                properties.AddRange(new PropertyDefinitionBase[]
                {
                    ItemSchema.ItemClass, ItemSchema.Subject, ItemSchema.Body, ItemSchema.Attachments, ItemSchema.DateTimeReceived,
                    ItemSchema.DateTimeCreated, ItemSchema.DateTimeSent, ItemSchema.Size, ItemSchema.Importance, ItemSchema.Sensitivity,
                    ItemSchema.LastModifiedTime, ItemSchema.ParentFolderId, ItemSchema.DisplayTo, ItemSchema.DisplayCc
                });
                if (item is Appointment)
                {
                    properties.Add(AppointmentSchema.AppointmentType);
                    properties.Add(AppointmentSchema.Duration);
                }

                PropertyDefinition.RuntimeHelpersInit();
                foreach (JProperty stored in record.Props.Properties())
                {
                    PropertyDefinition definition = PropertyDefinition.FromUri(stored.Name);
                    if (definition != null)
                    {
                        properties.Add(definition);
                    }
                }
            }

            if (propertySet != null)
            {
                properties.AddRange(propertySet);
            }

            foreach (PropertyDefinitionBase property in properties)
            {
                PropertyDefinition schemaProperty = property as PropertyDefinition;
                if (schemaProperty != null)
                {
                    if (item.PropertyBag.Properties.ContainsKey(schemaProperty) || schemaProperty == ServiceObjectSchema.ExtendedProperties)
                    {
                        continue;
                    }

                    if (schemaProperty == ItemSchema.Id && parentPath != "")
                    {
                        continue;
                    }

                    item.PropertyBag.Requested.Add(schemaProperty);
                    object value = SchemaValue(mailbox, record, item, schemaProperty, parentPath);
                    if (value != null)
                    {
                        item.PropertyBag.Properties[schemaProperty] = value;
                    }

                    continue;
                }

                ExtendedPropertyDefinition extended = (ExtendedPropertyDefinition)property;
                object extendedValue;
                if (TryExtendedValue(mailbox, record, extended, out extendedValue))
                {
                    item.ExtendedPropertiesInternal.SetExtendedProperty(extended, extendedValue);
                }
            }

            return item;
        }

        /// <summary>
        /// An attachment of a stored item. path = the item id and the attachment ids from the top
        /// item down, which is what its id carries. With content: file bytes, or the attached item
        /// with its first-class properties.
        /// </summary>
        private static Attachment MakeAttachment(ExchangeService service, MailboxEntry mailbox, AttachmentRecord record, string path, bool withContent)
        {
            Attachment attachment;
            if (record.Kind == "item")
            {
                ItemAttachment itemAttachment = new ItemAttachment();
                if (withContent && record.Item != null)
                {
                    itemAttachment.Item = service.MakeItem(mailbox, record.Item, null, path + "/");
                }

                attachment = itemAttachment;
            }
            else
            {
                FileAttachment fileAttachment = new FileAttachment();
                fileAttachment.FileName = record.FileName;
                fileAttachment.IsContactPhoto = record.IsContactPhoto;
                if (withContent)
                {
                    fileAttachment.Content = record.Content ?? new byte[0];
                }

                attachment = fileAttachment;
            }

            attachment.Id = StandInStore.MakeId("A", mailbox.Smtp, path);
            attachment.Name = record.Name;
            attachment.ContentType = record.ContentType;
            attachment.ContentId = record.ContentId;
            attachment.ContentLocation = record.ContentLocation;
            attachment.IsInline = record.IsInline;
            attachment.Size = record.Size;
            attachment.LastModifiedTime = record.LastModified ?? DateTime.MinValue;
            return attachment;
        }

        /// <summary>
        /// Object values to store: the item's loaded/assigned schema properties (not the ones the
        /// server computes), its extended properties and its attachments.
        /// </summary>
        private static void WriteRecord(Item item, ItemRecord record, ItemRecord previous)
        {
            record.Kind = item.GetType().Name;
            object itemClass;
            record.ItemClass = item.PropertyBag.Properties.TryGetValue(ItemSchema.ItemClass, out itemClass) && !string.IsNullOrEmpty((string)itemClass)
                ? (string)itemClass : (previous != null ? previous.ItemClass : item.DefaultItemClass);

            foreach (KeyValuePair<PropertyDefinition, object> kv in item.PropertyBag.Properties)
            {
                PropertyDefinition property = kv.Key;
                if (property == ItemSchema.Id || property == ItemSchema.ParentFolderId || property == ItemSchema.Attachments ||
                    property == ServiceObjectSchema.ExtendedProperties || property == ItemSchema.Size || property == ItemSchema.LastModifiedTime ||
                    property == ItemSchema.DisplayTo || property == ItemSchema.DisplayCc || property == ItemSchema.ItemClass)
                {
                    continue;
                }

                if (kv.Value == null || (kv.Value is EmailAddressCollection && ((EmailAddressCollection)kv.Value).Count == 0 && previous == null) ||
                    (kv.Value is StringList && ((StringList)kv.Value).Count == 0 && previous == null))
                {
                    continue;
                }

                record.Props[property.Uri] = ValueCodec.Encode(kv.Value);
            }

            object collection;
            if (item.PropertyBag.Properties.TryGetValue(ServiceObjectSchema.ExtendedProperties, out collection))
            {
                foreach (ExtendedProperty property in (ExtendedPropertyCollection)collection)
                {
                    ExtendedPropertyDefinition definition = property.PropertyDefinition;
                    record.Ext.RemoveAll(e => ToDefinition(e).Equals(definition));
                    if (property.Value == null)
                    {
                        continue;
                    }

                    record.Ext.Add(new ExtRecord
                    {
                        Tag = definition.Tag,
                        SetId = definition.SetGuid.HasValue ? definition.SetGuid.Value.ToString("D").ToUpperInvariant() : null,
                        Id = definition.Id,
                        Name = definition.Name,
                        Type = definition.MapiType.ToString(),
                        V = ValueCodec.Encode(ValueCodec.Coerce(property.Value, definition.MapiType))
                    });
                }
            }

            object attachments;
            if (item.PropertyBag.Properties.TryGetValue(ItemSchema.Attachments, out attachments))
            {
                List<AttachmentRecord> kept = new List<AttachmentRecord>();
                foreach (Attachment attachment in (AttachmentCollection)attachments)
                {
                    AttachmentRecord existing = null;
                    if (attachment.Id != null && previous != null)
                    {
                        string[] parts = StandInStore.ParseId(attachment.Id, "A", 3);
                        string last = parts == null ? null : parts[2].Substring(parts[2].LastIndexOf('/') + 1);
                        existing = previous.Attachments.FirstOrDefault(a => a.Id == last);
                    }

                    if (existing != null)
                    {
                        kept.Add(existing);
                        continue;
                    }

                    AttachmentRecord added = new AttachmentRecord
                    {
                        Id = (kept.Count == 0 ? 1 : kept.Max(a => int.TryParse(a.Id, out int n) ? n : 0) + 1).ToString(),
                        Name = attachment.Name,
                        ContentType = attachment.ContentType,
                        ContentId = attachment.ContentId,
                        ContentLocation = attachment.ContentLocation,
                        IsInline = attachment.IsInline,
                        LastModified = DateTime.UtcNow
                    };

                    FileAttachment file = attachment as FileAttachment;
                    if (file != null)
                    {
                        added.Kind = "file";
                        added.FileName = file.FileName;
                        added.IsContactPhoto = file.IsContactPhoto;
                        added.Content = file.Content ?? new byte[0];
                        added.Size = added.Content.Length;
                    }
                    else
                    {
                        added.Kind = "item";
                        Item attached = ((ItemAttachment)attachment).Item;
                        if (attached != null)
                        {
                            added.Item = new ItemRecord { Id = "", Created = DateTime.UtcNow, LastModified = DateTime.UtcNow };
                            WriteRecord(attached, added.Item, null);
                            added.Item.Size = Encoding.UTF8.GetByteCount(Newtonsoft.Json.JsonConvert.SerializeObject(added.Item, StandInStore.JsonSettings));
                            added.Size = added.Item.Size;
                        }
                    }

                    attachment.Id = null;
                    kept.Add(added);
                }

                record.Attachments = kept;
            }
        }

        #endregion

        #region Public operations

        /// <summary>
        /// Every call returns all folders under the root as Create changes and a fresh sync state,
        /// whatever syncState holds. The EWS service returns only the changes since the given sync
        /// state.
        /// </summary>
        public ChangeCollection<FolderChange> SyncFolderHierarchy(FolderId syncFolderId, PropertySet propertySet, string syncState)
        {
            return Execute(session =>
            {
                FolderRef root = ResolveFolder(session, syncFolderId ?? new FolderId(WellKnownFolderName.MsgFolderRoot));
                ChangeCollection<FolderChange> changes = new ChangeCollection<FolderChange>();
                foreach (FolderRecord record in Descendants(session.FoldersOf(root.Mailbox), root.Record))
                {
                    changes.Add(new FolderChange { ChangeType = ChangeType.Create, Folder = MakeFolder(session, root.Mailbox, record, propertySet) });
                }

                changes.SyncState = StandInStore.MakeId("S", root.Mailbox.Smtp, DateTime.UtcNow.Ticks.ToString());
                changes.MoreChangesAvailable = false;
                return changes;
            });
        }

        public ChangeCollection<FolderChange> SyncFolderHierarchy(PropertySet propertySet, string syncState)
        {
            return SyncFolderHierarchy(null, propertySet, syncState);
        }

        public FindFoldersResults FindFolders(FolderId parentFolderId, FolderView view)
        {
            return FindFolders(parentFolderId, null, view);
        }

        public FindFoldersResults FindFolders(WellKnownFolderName parentFolderName, FolderView view)
        {
            return FindFolders(new FolderId(parentFolderName), null, view);
        }

        public FindFoldersResults FindFolders(FolderId parentFolderId, SearchFilter searchFilter, FolderView view)
        {
            return Execute(session =>
            {
                FolderRef parent = ResolveFolder(session, parentFolderId);
                List<FolderRecord> folders = session.FoldersOf(parent.Mailbox);
                // SoftDeleted traversal always gives an empty result in this stub. The EWS service
                // lists the soft-deleted subfolders.
                IEnumerable<FolderRecord> candidates = view.Traversal == FolderTraversal.Deep ? Descendants(folders, parent.Record)
                    : view.Traversal == FolderTraversal.SoftDeleted ? Enumerable.Empty<FolderRecord>() : Children(folders, parent.Record);
                List<FolderRecord> matching = candidates.Where(f => searchFilter == null ||
                    searchFilter.Matches(p => FolderValue(session, parent.Mailbox, f, p))).ToList();

                FindFoldersResults results = new FindFoldersResults();
                int offset;
                foreach (FolderRecord record in Page(matching, view, out offset))
                {
                    results.Folders.Add(MakeFolder(session, parent.Mailbox, record, view.PropertySet));
                }

                results.TotalCount = matching.Count;
                SetPaging(matching.Count, offset, results.Folders.Count, view, out bool more, out int? next);
                results.MoreAvailable = more;
                results.NextPageOffset = next;
                return results;
            });
        }

        private static List<T> Page<T>(List<T> all, PagedView view, out int offset)
        {
            offset = view.OffsetBasePoint == OffsetBasePoint.Beginning ? view.Offset : Math.Max(0, all.Count - view.Offset - view.PageSize);
            return all.Skip(offset).Take(view.OffsetBasePoint == OffsetBasePoint.Beginning ? view.PageSize : Math.Min(view.PageSize, Math.Max(0, all.Count - view.Offset))).ToList();
        }

        private static void SetPaging(int total, int offset, int returned, PagedView view, out bool moreAvailable, out int? nextPageOffset)
        {
            if (view.OffsetBasePoint == OffsetBasePoint.Beginning)
            {
                moreAvailable = offset + returned < total;
                nextPageOffset = moreAvailable ? (int?)(offset + returned) : null;
            }
            else
            {
                moreAvailable = offset > 0;
                nextPageOffset = moreAvailable ? (int?)(view.Offset + returned) : null;
            }
        }

        public FindItemsResults<Item> FindItems(FolderId parentFolderId, ItemView view)
        {
            return FindItems(parentFolderId, (SearchFilter)null, view);
        }

        public FindItemsResults<Item> FindItems(FolderId parentFolderId, SearchFilter searchFilter, ItemView view)
        {
            return Execute(session =>
            {
                FolderRef parent = ResolveFolder(session, parentFolderId);
                // SoftDeleted and Associated traversal always give an empty list in this stub. The
                // EWS service returns the soft-deleted items or the folder's associated items.
                List<ItemRecord> matching = view.Traversal != ItemTraversal.Shallow ? new List<ItemRecord>()
                    : session.Store.ReadItems(parent.Mailbox).Where(r => r.FolderId == parent.Record.Id).ToList();
                if (searchFilter != null)
                {
                    matching = matching.Where(r => searchFilter.Matches(p => FullValue(parent.Mailbox, r, p))).ToList();
                }

                matching = matching.OrderByDescending(r => (DateTime)(SchemaValue(parent.Mailbox, r, null, ItemSchema.DateTimeReceived, "") ?? r.Created))
                    .ThenBy(r => r.Id, StringComparer.Ordinal).ToList();

                FindItemsResults<Item> results = new FindItemsResults<Item>();
                int offset;
                foreach (ItemRecord record in Page(matching, view, out offset))
                {
                    results.Items.Add(MakeItem(parent.Mailbox, record, view.PropertySet, ""));
                }

                results.TotalCount = matching.Count;
                SetPaging(matching.Count, offset, results.Items.Count, view, out bool more, out int? next);
                results.MoreAvailable = more;
                results.NextPageOffset = next;
                return results;
            });
        }

        /// <summary>
        /// Query strings (AQS) are not understood by the stand-in server; an empty one lists all.
        /// </summary>
        public FindItemsResults<Item> FindItems(FolderId parentFolderId, string queryString, ItemView view)
        {
            if (!string.IsNullOrEmpty(queryString))
            {
                throw Error(ServiceError.ErrorInvalidRequest, "The request is invalid.");
            }

            return FindItems(parentFolderId, (SearchFilter)null, view);
        }

        private object FullValue(MailboxEntry mailbox, ItemRecord record, PropertyDefinitionBase property)
        {
            PropertyDefinition schemaProperty = property as PropertyDefinition;
            if (schemaProperty != null)
            {
                return SchemaValue(mailbox, record, CreateItemObject(this, record.Kind, record.ItemClass), schemaProperty, "");
            }

            object value;
            return TryExtendedValue(mailbox, record, (ExtendedPropertyDefinition)property, out value) ? value : null;
        }

        internal FindItemsResults<Appointment> FindAppointments(FolderId folderId, CalendarView view)
        {
            return Execute(session =>
            {
                FolderRef parent = ResolveFolder(session, folderId);
                DateTime start = ValueCodec.ToUtc(view.StartDate);
                DateTime end = ValueCodec.ToUtc(view.EndDate);
                List<Appointment> found = new List<Appointment>();
                // Each stored item counts as one appointment, matched on its own Start and End.
                // Recurring series are not expanded into occurrences, as the EWS service does for
                // a CalendarView.
                foreach (ItemRecord record in session.Store.ReadItems(parent.Mailbox).Where(r => r.FolderId == parent.Record.Id))
                {
                    Appointment shape = CreateItemObject(this, record.Kind, record.ItemClass) as Appointment;
                    if (shape == null)
                    {
                        continue;
                    }

                    object s = SchemaValue(parent.Mailbox, record, shape, AppointmentSchema.Start, "");
                    object e = SchemaValue(parent.Mailbox, record, shape, AppointmentSchema.End, "") ?? s;
                    if (s == null || (DateTime)s >= end || (DateTime)e < start)
                    {
                        continue;
                    }

                    found.Add((Appointment)MakeItem(parent.Mailbox, record, view.PropertySet, ""));
                }

                FindItemsResults<Appointment> results = new FindItemsResults<Appointment>();
                int max = view.MaxItemsReturned ?? int.MaxValue;
                foreach (Appointment appointment in found.OrderBy(a => a.PropertyBag.Properties.ContainsKey(AppointmentSchema.Start) ? a.Start : DateTime.MinValue).Take(max))
                {
                    results.Items.Add(appointment);
                }

                results.TotalCount = found.Count;
                results.MoreAvailable = found.Count > results.Items.Count;
                return results;
            });
        }

        public ServiceResponseCollection<GetFolderResponse> BindToFolders(IEnumerable<FolderId> folderIds, PropertySet propertySet)
        {
            return Execute(session =>
            {
                ServiceResponseCollection<GetFolderResponse> responses = new ServiceResponseCollection<GetFolderResponse>();
                foreach (FolderId folderId in folderIds)
                {
                    GetFolderResponse response = new GetFolderResponse();
                    try
                    {
                        FolderRef folder = ResolveFolder(session, folderId);
                        response.Folder = MakeFolder(session, folder.Mailbox, folder.Record, propertySet);
                    }
                    catch (ServiceResponseException ex)
                    {
                        response.SetError(ex.ErrorCode, ex.Message);
                    }

                    responses.Add(response);
                }

                return responses;
            });
        }

        internal Folder BindFolder(FolderId folderId, PropertySet propertySet)
        {
            return Execute(session =>
            {
                FolderRef folder = ResolveFolder(session, folderId);
                return MakeFolder(session, folder.Mailbox, folder.Record, propertySet);
            });
        }

        private sealed class ItemRef
        {
            internal MailboxEntry Mailbox;
            internal ItemRecord Record;
        }

        private static ItemRef ResolveItem(Session session, ItemId itemId)
        {
            string[] parts = itemId == null ? null : StandInStore.ParseId(itemId.UniqueId, "I", 3);
            if (parts == null)
            {
                throw Error(ServiceError.ErrorInvalidIdMalformed, "Id is malformed.");
            }

            MailboxEntry mailbox = session.Mailbox(parts[1]);
            ItemRecord record = session.Store.ReadItem(mailbox, parts[2]);
            if (record == null)
            {
                throw Error(ServiceError.ErrorItemNotFound, StandInStore.NotFoundMessage);
            }

            return new ItemRef { Mailbox = mailbox, Record = record };
        }

        public ServiceResponseCollection<GetItemResponse> BindToItems(IEnumerable<ItemId> itemIds, PropertySet propertySet)
        {
            return Execute(session =>
            {
                ServiceResponseCollection<GetItemResponse> responses = new ServiceResponseCollection<GetItemResponse>();
                foreach (ItemId itemId in itemIds)
                {
                    GetItemResponse response = new GetItemResponse();
                    try
                    {
                        ItemRef item = ResolveItem(session, itemId);
                        response.Item = MakeItem(item.Mailbox, item.Record, propertySet, "");
                    }
                    catch (ServiceResponseException ex)
                    {
                        response.SetError(ex.ErrorCode, ex.Message);
                    }

                    responses.Add(response);
                }

                return responses;
            });
        }

        internal Item BindItem(ItemId itemId, PropertySet propertySet)
        {
            return Execute(session =>
            {
                ItemRef item = ResolveItem(session, itemId);
                return MakeItem(item.Mailbox, item.Record, propertySet, "");
            });
        }

        /// <summary>
        /// messageDisposition and sendInvitationsMode are ignored: items are only stored, in Drafts
        /// when no folder is given. With SendOnly or SendAndSaveCopy, the EWS service sends
        /// messages, and with a send mode it sends meeting invitations.
        /// </summary>
        public ServiceResponseCollection<ServiceResponse> CreateItems(IEnumerable<Item> items, FolderId parentFolderId,
            MessageDisposition? messageDisposition, SendInvitationsMode? sendInvitationsMode)
        {
            return Execute(session =>
            {
                ServiceResponseCollection<ServiceResponse> responses = new ServiceResponseCollection<ServiceResponse>();
                foreach (Item item in items)
                {
                    ServiceResponse response = new ServiceResponse();
                    try
                    {
                        CreateItem(session, item, parentFolderId);
                    }
                    catch (ServiceResponseException ex)
                    {
                        response.SetError(ex.ErrorCode, ex.Message);
                    }
                    catch (ServiceLocalException ex)
                    {
                        response.SetError(ServiceError.ErrorInvalidArgument, ex.Message);
                    }

                    responses.Add(response);
                }

                return responses;
            });
        }

        internal void CreateItem(Item item, FolderId parentFolderId)
        {
            Execute(session => { CreateItem(session, item, parentFolderId); return true; });
        }

        private void CreateItem(Session session, Item item, FolderId parentFolderId)
        {
            FolderRef parent = ResolveFolder(session, parentFolderId ?? new FolderId(WellKnownFolderName.Drafts));
            DateTime now = DateTime.UtcNow;
            ItemRecord record = new ItemRecord { Id = Guid.NewGuid().ToString("N"), FolderId = parent.Record.Id, Created = now, LastModified = now };
            WriteRecord(item, record, null);
            session.Store.WriteItem(parent.Mailbox, record);
            session.Counts.Remove(parent.Mailbox.Smtp);
            Reload(item, parent.Mailbox, record);
        }

        /// <summary>
        /// After a save the object carries its new id, size and time stamps, and its attachments
        /// their ids, as the real service returns them.
        /// </summary>
        private void Reload(Item item, MailboxEntry mailbox, ItemRecord record)
        {
            item.Service = this;
            item.PropertyBag.Properties[ItemSchema.Id] = MakeItemId(mailbox, record);
            item.PropertyBag.Properties[ItemSchema.Size] = record.Size;
            item.PropertyBag.Properties[ItemSchema.LastModifiedTime] = record.LastModified;
            item.PropertyBag.Properties[ItemSchema.ItemClass] = record.ItemClass;
            object attachments;
            if (item.PropertyBag.Properties.TryGetValue(ItemSchema.Attachments, out attachments))
            {
                AttachmentCollection collection = (AttachmentCollection)attachments;
                for (int i = 0; i < collection.Count && i < record.Attachments.Count; i++)
                {
                    collection[i].Id = StandInStore.MakeId("A", mailbox.Smtp, record.Id + "/" + record.Attachments[i].Id);
                    collection[i].Size = record.Attachments[i].Size;
                }
            }
        }

        internal void UpdateItem(Item item)
        {
            Execute(session =>
            {
                ItemRef existing = ResolveItem(session, item.Id);
                ItemRecord previous = Newtonsoft.Json.JsonConvert.DeserializeObject<ItemRecord>(
                    Newtonsoft.Json.JsonConvert.SerializeObject(existing.Record, StandInStore.JsonSettings), StandInStore.JsonSettings);
                existing.Record.LastModified = DateTime.UtcNow;
                WriteRecord(item, existing.Record, previous);
                session.Store.WriteItem(existing.Mailbox, existing.Record);
                Reload(item, existing.Mailbox, existing.Record);
                return true;
            });
        }

        /// <summary>
        /// sendCancellationsMode and affectedTaskOccurrences are ignored in this stub. No
        /// cancellations are sent, and no task occurrence is treated apart.
        /// </summary>
        public ServiceResponseCollection<ServiceResponse> DeleteItems(IEnumerable<ItemId> itemIds, DeleteMode deleteMode,
            SendCancellationsMode? sendCancellationsMode, AffectedTaskOccurrence? affectedTaskOccurrences)
        {
            return Execute(session =>
            {
                ServiceResponseCollection<ServiceResponse> responses = new ServiceResponseCollection<ServiceResponse>();
                foreach (ItemId itemId in itemIds)
                {
                    ServiceResponse response = new ServiceResponse();
                    try
                    {
                        DeleteItem(session, itemId, deleteMode);
                    }
                    catch (ServiceResponseException ex)
                    {
                        response.SetError(ex.ErrorCode, ex.Message);
                    }

                    responses.Add(response);
                }

                return responses;
            });
        }

        internal void DeleteItem(ItemId itemId, DeleteMode deleteMode)
        {
            Execute(session => { DeleteItem(session, itemId, deleteMode); return true; });
        }

        /// <summary>
        /// HardDelete removes the item; MoveToDeletedItems moves it to Deleted Items, SoftDelete to
        /// Recoverable Items\Deletions (an item already there is removed).
        /// </summary>
        private void DeleteItem(Session session, ItemId itemId, DeleteMode deleteMode)
        {
            ItemRef item = ResolveItem(session, itemId);
            if (deleteMode != DeleteMode.HardDelete)
            {
                string target = deleteMode == DeleteMode.MoveToDeletedItems ? "DeletedItems" : "RecoverableItemsDeletions";
                FolderRecord folder = session.FoldersOf(item.Mailbox).FirstOrDefault(f => f.WellKnown == target);
                if (folder != null && folder.Id != item.Record.FolderId)
                {
                    item.Record.FolderId = folder.Id;
                    item.Record.LastModified = DateTime.UtcNow;
                    session.Store.WriteItem(item.Mailbox, item.Record);
                    session.Counts.Remove(item.Mailbox.Smtp);
                    return;
                }
            }

            session.Store.DeleteItem(item.Mailbox, item.Record.Id);
            session.Counts.Remove(item.Mailbox.Smtp);
        }

        public ServiceResponseCollection<MoveCopyItemResponse> MoveItems(IEnumerable<ItemId> itemIds, FolderId destinationFolderId)
        {
            return MoveOrCopyItems(itemIds, destinationFolderId, true);
        }

        public ServiceResponseCollection<MoveCopyItemResponse> CopyItems(IEnumerable<ItemId> itemIds, FolderId destinationFolderId)
        {
            return MoveOrCopyItems(itemIds, destinationFolderId, false);
        }

        private ServiceResponseCollection<MoveCopyItemResponse> MoveOrCopyItems(IEnumerable<ItemId> itemIds, FolderId destinationFolderId, bool move)
        {
            return Execute(session =>
            {
                ServiceResponseCollection<MoveCopyItemResponse> responses = new ServiceResponseCollection<MoveCopyItemResponse>();
                foreach (ItemId itemId in itemIds)
                {
                    MoveCopyItemResponse response = new MoveCopyItemResponse();
                    try
                    {
                        response.Item = MoveOrCopyItem(session, itemId, destinationFolderId, move);
                    }
                    catch (ServiceResponseException ex)
                    {
                        response.SetError(ex.ErrorCode, ex.Message);
                    }

                    responses.Add(response);
                }

                return responses;
            });
        }

        internal Item MoveOrCopyItem(ItemId itemId, FolderId destinationFolderId, bool move)
        {
            return Execute(session => MoveOrCopyItem(session, itemId, destinationFolderId, move));
        }

        private Item MoveOrCopyItem(Session session, ItemId itemId, FolderId destinationFolderId, bool move)
        {
            ItemRef item = ResolveItem(session, itemId);
            FolderRef destination = ResolveFolder(session, destinationFolderId);
            bool sameMailbox = string.Equals(item.Mailbox.Smtp, destination.Mailbox.Smtp, StringComparison.OrdinalIgnoreCase);
            if (move && sameMailbox)
            {
                item.Record.FolderId = destination.Record.Id;
            }
            else
            {
                if (move)
                {
                    session.Store.DeleteItem(item.Mailbox, item.Record.Id);
                }

                item.Record.Id = Guid.NewGuid().ToString("N");
                item.Record.FolderId = destination.Record.Id;
                item.Record.Created = DateTime.UtcNow;
            }

            item.Record.LastModified = DateTime.UtcNow;
            session.Store.WriteItem(destination.Mailbox, item.Record);
            session.Counts.Remove(item.Mailbox.Smtp);
            session.Counts.Remove(destination.Mailbox.Smtp);
            return MakeItem(destination.Mailbox, item.Record, PropertySet.IdOnly, "");
        }

        /// <summary>
        /// bodyType and additionalProperties are ignored in this stub. Attached items always come
        /// with their first-class properties and the body as stored.
        /// </summary>
        public ServiceResponseCollection<GetAttachmentResponse> GetAttachments(string[] attachmentIds, BodyType? bodyType,
            IEnumerable<PropertyDefinitionBase> additionalProperties)
        {
            return Execute(session =>
            {
                ServiceResponseCollection<GetAttachmentResponse> responses = new ServiceResponseCollection<GetAttachmentResponse>();
                foreach (string attachmentId in attachmentIds)
                {
                    GetAttachmentResponse response = new GetAttachmentResponse();
                    try
                    {
                        response.Attachment = GetAttachment(session, attachmentId);
                    }
                    catch (ServiceResponseException ex)
                    {
                        response.SetError(ex.ErrorCode, ex.Message);
                    }

                    responses.Add(response);
                }

                return responses;
            });
        }

        private Attachment GetAttachment(Session session, string attachmentId)
        {
            string[] parts = StandInStore.ParseId(attachmentId, "A", 3);
            if (parts == null)
            {
                throw Error(ServiceError.ErrorInvalidIdMalformed, "Id is malformed.");
            }

            MailboxEntry mailbox = session.Mailbox(parts[1]);
            string[] path = parts[2].Split('/');
            ItemRecord owner = session.Store.ReadItem(mailbox, path[0]);
            AttachmentRecord attachment = null;
            for (int i = 1; owner != null && i < path.Length; i++)
            {
                attachment = owner.Attachments.FirstOrDefault(a => a.Id == path[i]);
                owner = i + 1 < path.Length && attachment != null ? attachment.Item : owner;
                if (attachment == null)
                {
                    owner = null;
                }
            }

            if (attachment == null)
            {
                throw Error(ServiceError.ErrorItemNotFound, StandInStore.NotFoundMessage);
            }

            return MakeAttachment(this, mailbox, attachment, parts[2], true);
        }

        /// <summary>
        /// expandGroupMembership is ignored. Only mailbox entries are listed, never group members.
        /// </summary>
        public GetSearchableMailboxesResponse GetSearchableMailboxes(string searchFilter, bool expandGroupMembership)
        {
            return Execute(session =>
            {
                IEnumerable<MailboxEntry> mailboxes = session.Store.ReadMailboxes();
                if (!string.IsNullOrEmpty(searchFilter))
                {
                    mailboxes = mailboxes.Where(m => (m.Smtp ?? "").IndexOf(searchFilter, StringComparison.OrdinalIgnoreCase) >= 0 ||
                        (m.DisplayName ?? "").IndexOf(searchFilter, StringComparison.OrdinalIgnoreCase) >= 0);
                }

                GetSearchableMailboxesResponse response = new GetSearchableMailboxesResponse();
                response.SearchableMailboxes = mailboxes.Select(m => new SearchableMailbox
                {
                    Guid = NameGuid(m.Smtp),
                    SmtpAddress = m.Smtp,
                    DisplayName = m.DisplayName,
                    ReferenceId = m.Smtp
                }).ToArray();
                return response;
            });
        }

        internal static Guid NameGuid(string name)
        {
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes((name ?? "").ToLowerInvariant())));
            }
        }

        #endregion

        #region Folder writes

        internal void CreateFolder(Folder folder, FolderId parentFolderId)
        {
            Execute(session =>
            {
                FolderRef parent = ResolveFolder(session, parentFolderId);
                List<FolderRecord> folders = session.FoldersOf(parent.Mailbox);
                object displayName;
                folder.PropertyBag.Properties.TryGetValue(FolderSchema.DisplayName, out displayName);
                if (string.IsNullOrEmpty((string)displayName))
                {
                    throw Error(ServiceError.ErrorInvalidArgument, "The folder name is invalid.");
                }

                if (Children(folders, parent.Record).Any(f => string.Equals(f.DisplayName, (string)displayName, StringComparison.OrdinalIgnoreCase)))
                {
                    throw Error(ServiceError.ErrorFolderExists, "A folder with the specified name already exists.");
                }

                object folderClass;
                folder.PropertyBag.Properties.TryGetValue(FolderSchema.FolderClass, out folderClass);
                FolderRecord record = new FolderRecord
                {
                    Id = Guid.NewGuid().ToString("N"),
                    ParentId = parent.Record.Id,
                    DisplayName = (string)displayName,
                    FolderClass = (string)folderClass ?? folder.DefaultFolderClass ?? "IPF.Note"
                };
                folders.Add(record);
                session.SaveFolders(parent.Mailbox);
                folder.Service = this;
                folder.PropertyBag.Properties[FolderSchema.Id] = MakeFolderId(parent.Mailbox, record);
                folder.PropertyBag.Properties[FolderSchema.FolderClass] = record.FolderClass;
                return true;
            });
        }

        internal void UpdateFolder(Folder folder)
        {
            Execute(session =>
            {
                FolderRef existing = ResolveFolder(session, folder.Id);
                object value;
                if (folder.PropertyBag.Properties.TryGetValue(FolderSchema.DisplayName, out value))
                {
                    existing.Record.DisplayName = (string)value;
                }

                if (folder.PropertyBag.Properties.TryGetValue(FolderSchema.FolderClass, out value))
                {
                    existing.Record.FolderClass = (string)value;
                }

                session.SaveFolders(existing.Mailbox);
                return true;
            });
        }

        internal void DeleteFolder(FolderId folderId, DeleteMode deleteMode)
        {
            Execute(session =>
            {
                FolderRef folder = ResolveFolder(session, folderId);
                if (folder.Record.WellKnown != null)
                {
                    throw Error(ServiceError.ErrorDeleteDistinguishedFolder, "Distinguished folders cannot be deleted.");
                }

                List<FolderRecord> folders = session.FoldersOf(folder.Mailbox);
                FolderRecord deletedItems = folders.FirstOrDefault(f => f.WellKnown == "DeletedItems");
                if (deleteMode == DeleteMode.MoveToDeletedItems && deletedItems != null && !IsWithin(folders, folder.Record, deletedItems))
                {
                    folder.Record.ParentId = deletedItems.Id;
                }
                else
                {
                    // SoftDelete and HardDelete both remove the folder, its subfolders and their
                    // items outright in this stub. The EWS service keeps soft-deleted folders
                    // recoverable.
                    HashSet<string> removed = new HashSet<string>(Descendants(folders, folder.Record).Select(f => f.Id)) { folder.Record.Id };
                    foreach (ItemRecord item in session.Store.ReadItems(folder.Mailbox).Where(i => removed.Contains(i.FolderId)).ToList())
                    {
                        session.Store.DeleteItem(folder.Mailbox, item.Id);
                    }

                    folders.RemoveAll(f => removed.Contains(f.Id));
                }

                session.SaveFolders(folder.Mailbox);
                return true;
            });
        }

        private static bool IsWithin(List<FolderRecord> folders, FolderRecord folder, FolderRecord ancestor)
        {
            for (FolderRecord f = folder; f != null; f = folders.FirstOrDefault(p => p.Id == f.ParentId))
            {
                if (f.Id == ancestor.Id)
                {
                    return true;
                }
            }

            return false;
        }

        internal Folder MoveOrCopyFolder(FolderId folderId, FolderId destinationFolderId, bool move)
        {
            return Execute(session =>
            {
                FolderRef folder = ResolveFolder(session, folderId);
                FolderRef destination = ResolveFolder(session, destinationFolderId);
                if (folder.Record.WellKnown != null && move)
                {
                    throw Error(ServiceError.ErrorMoveCopyFailed, "Distinguished folders cannot be moved.");
                }

                List<FolderRecord> sourceFolders = session.FoldersOf(folder.Mailbox);
                if (IsWithin(session.FoldersOf(destination.Mailbox), destination.Record, folder.Record))
                {
                    throw Error(ServiceError.ErrorMoveCopyFailed, "The folder cannot be moved or copied into itself.");
                }

                if (move && string.Equals(folder.Mailbox.Smtp, destination.Mailbox.Smtp, StringComparison.OrdinalIgnoreCase))
                {
                    folder.Record.ParentId = destination.Record.Id;
                    session.SaveFolders(folder.Mailbox);
                    return MakeFolder(session, folder.Mailbox, folder.Record, null);
                }

                FolderRecord copy = CopyFolderTree(session, folder.Mailbox, folder.Record, destination.Mailbox, destination.Record.Id);
                session.SaveFolders(destination.Mailbox);
                if (move)
                {
                    folder.Record.WellKnown = null;
                    session.SaveFolders(folder.Mailbox);
                }

                return MakeFolder(session, destination.Mailbox, copy, null);
            });
        }

        private FolderRecord CopyFolderTree(Session session, MailboxEntry sourceMailbox, FolderRecord source, MailboxEntry targetMailbox, string parentId)
        {
            FolderRecord copy = new FolderRecord { Id = Guid.NewGuid().ToString("N"), ParentId = parentId, DisplayName = source.DisplayName, FolderClass = source.FolderClass };
            session.FoldersOf(targetMailbox).Add(copy);
            foreach (ItemRecord item in session.Store.ReadItems(sourceMailbox).Where(i => i.FolderId == source.Id).ToList())
            {
                item.Id = Guid.NewGuid().ToString("N");
                item.FolderId = copy.Id;
                session.Store.WriteItem(targetMailbox, item);
            }

            foreach (FolderRecord child in Children(session.FoldersOf(sourceMailbox), source).ToList())
            {
                CopyFolderTree(session, sourceMailbox, child, targetMailbox, copy.Id);
            }

            session.Counts.Remove(targetMailbox.Smtp);
            return copy;
        }

        #endregion
    }
}
