// Stand-in for the Exchange server behind the EWS Managed API: mailboxes, folders, items and attachments kept as JSON files.
//
// Store layout. An ExchangeService whose Url is https://<host>/EWS/Exchange.asmx works on the folder
// $EWS_STANDIN_DIR/<host>/ (host in lower case, port ignored); when EWS_STANDIN_DIR is unset or that
// folder is missing, every call fails like an unreachable server. In the folder: store.json holds the
// settings ("autoCreateMailboxes", default true: a mailbox that is logged into or addressed and not yet
// listed is added to mailboxes.json and given its folders); mailboxes.json lists the mailboxes
// (smtp, displayName, optional password: when set, a login with another password gets HTTP 401; optional
// hasArchive: gives the mailbox an In-Place Archive); mbx/<smtp>/folders.json is the folder tree (written
// with the distinguished folders on first access) and mbx/<smtp>/items/<id>.json one item each, with its
// schema properties under "props" (keyed by EWS uri), its extended properties under "ext" and its
// attachments (content in base64, item attachments nested). Public folders, when the store has them:
// public/folders.json holds their tree in the same records, the root marked "wellKnown": "PublicFoldersRoot",
// and public/items/<id>.json their items; PublicFoldersRoot resolves there for any login (without public/,
// the folder is not found). Minimal store:
//
//   $EWS_STANDIN_DIR/localhost/store.json      {"autoCreateMailboxes": true}
//   $EWS_STANDIN_DIR/localhost/mailboxes.json  [{"smtp": "alice@example.com", "displayName": "Alice", "password": "secret"},
//                                               {"smtp": "bob@example.com", "displayName": "Bob", "hasArchive": true}]
//   $EWS_STANDIN_DIR/localhost/mbx/alice@example.com/items/0f1e....json  (written by the service)
//      {"id": "0f1e...", "folderId": "<folder id from folders.json>", "kind": "EmailMessage", "itemClass": "IPM.Note",
//       "created": "2024-01-02T03:04:05.0000000Z", "lastModified": "...", "size": 1234,
//       "props": {"item:Subject": "Hello", "item:Body": {"bodyType": "HTML", "text": "<p>Hi</p>"},
//                 "message:From": {"name": "Bob", "address": "bob@example.com", "routingType": "SMTP"}},
//       "ext": [{"tag": 4240, "type": "Integer", "v": 1}],
//       "attachments": [{"id": "1", "kind": "file", "name": "a.txt", "contentType": "text/plain", "content": "aGk="}]}
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Microsoft.Exchange.WebServices.Data
{
    internal sealed class StoreSettings
    {
        public bool AutoCreateMailboxes { get; set; } = true;
    }

    internal sealed class MailboxEntry
    {
        public string Smtp { get; set; }

        public string DisplayName { get; set; }

        public string Password { get; set; }

        public bool HasArchive { get; set; }

        [JsonExtensionData]
        public IDictionary<string, JToken> Other { get; set; }
    }

    internal sealed class FolderRecord
    {
        public string Id { get; set; }

        public string ParentId { get; set; }

        public string DisplayName { get; set; }

        public string FolderClass { get; set; }

        public string WellKnown { get; set; }
    }

    internal sealed class ExtRecord
    {
        public int? Tag { get; set; }

        public string SetId { get; set; }

        public int? Id { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        public JToken V { get; set; }
    }

    internal sealed class AttachmentRecord
    {
        public string Id { get; set; }

        public string Kind { get; set; }

        public string Name { get; set; }

        public string ContentType { get; set; }

        public string ContentId { get; set; }

        public string ContentLocation { get; set; }

        public bool IsInline { get; set; }

        public bool IsContactPhoto { get; set; }

        public string FileName { get; set; }

        public int Size { get; set; }

        public DateTime? LastModified { get; set; }

        public byte[] Content { get; set; }

        public ItemRecord Item { get; set; }
    }

    internal sealed class ItemRecord
    {
        public string Id { get; set; }

        public string FolderId { get; set; }

        public string Kind { get; set; }

        public string ItemClass { get; set; }

        public DateTime Created { get; set; }

        public DateTime LastModified { get; set; }

        public int Size { get; set; }

        public JObject Props { get; set; } = new JObject();

        public List<ExtRecord> Ext { get; set; } = new List<ExtRecord>();

        public List<AttachmentRecord> Attachments { get; set; } = new List<AttachmentRecord>();
    }

    /// <summary>
    /// One store folder ($EWS_STANDIN_DIR/host). All access goes through a lock per folder, so the
    /// source thread and the worker threads of one process never interleave their file updates.
    /// </summary>
    internal sealed class StandInStore
    {
        internal const string NotFoundMessage = "The specified object was not found in the store.";
        internal const string NoMailboxMessage = "The SMTP address has no mailbox associated with it.";
        internal const string FolderNotFoundMessage = "The specified folder could not be found in the store.";

        /// <summary>The address under which the public folders (folder public/) are served as a mailbox.</summary>
        internal const string PublicFolders = "public";

        private static readonly Dictionary<string, StandInStore> stores_ = new Dictionary<string, StandInStore>(StringComparer.OrdinalIgnoreCase);

        internal static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            DateTimeZoneHandling = DateTimeZoneHandling.Utc,
            Formatting = Formatting.Indented
        };

        private static readonly object[][] distinguishedFolders_ =
        {
            // name, parent, display name, folder class
            new object[] { WellKnownFolderName.Root, null, "", null },
            new object[] { WellKnownFolderName.MsgFolderRoot, WellKnownFolderName.Root, "Top of Information Store", "IPF.Note" },
            new object[] { WellKnownFolderName.Inbox, WellKnownFolderName.MsgFolderRoot, "Inbox", "IPF.Note" },
            new object[] { WellKnownFolderName.Drafts, WellKnownFolderName.MsgFolderRoot, "Drafts", "IPF.Note" },
            new object[] { WellKnownFolderName.SentItems, WellKnownFolderName.MsgFolderRoot, "Sent Items", "IPF.Note" },
            new object[] { WellKnownFolderName.DeletedItems, WellKnownFolderName.MsgFolderRoot, "Deleted Items", "IPF.Note" },
            new object[] { WellKnownFolderName.Outbox, WellKnownFolderName.MsgFolderRoot, "Outbox", "IPF.Note" },
            new object[] { WellKnownFolderName.JunkEmail, WellKnownFolderName.MsgFolderRoot, "Junk Email", "IPF.Note" },
            new object[] { WellKnownFolderName.Calendar, WellKnownFolderName.MsgFolderRoot, "Calendar", "IPF.Appointment" },
            new object[] { WellKnownFolderName.Contacts, WellKnownFolderName.MsgFolderRoot, "Contacts", "IPF.Contact" },
            new object[] { WellKnownFolderName.Tasks, WellKnownFolderName.MsgFolderRoot, "Tasks", "IPF.Task" },
            new object[] { WellKnownFolderName.Notes, WellKnownFolderName.MsgFolderRoot, "Notes", "IPF.StickyNote" },
            new object[] { WellKnownFolderName.Journal, WellKnownFolderName.MsgFolderRoot, "Journal", "IPF.Journal" },
            new object[] { WellKnownFolderName.RecoverableItemsRoot, WellKnownFolderName.Root, "Recoverable Items", null },
            new object[] { WellKnownFolderName.RecoverableItemsDeletions, WellKnownFolderName.RecoverableItemsRoot, "Deletions", null },
            new object[] { WellKnownFolderName.RecoverableItemsVersions, WellKnownFolderName.RecoverableItemsRoot, "Versions", null },
            new object[] { WellKnownFolderName.RecoverableItemsPurges, WellKnownFolderName.RecoverableItemsRoot, "Purges", null },
        };

        private static readonly object[][] archiveFolders_ =
        {
            new object[] { WellKnownFolderName.ArchiveRoot, null, "", null },
            new object[] { WellKnownFolderName.ArchiveMsgFolderRoot, WellKnownFolderName.ArchiveRoot, "Top of Information Store", "IPF.Note" },
            new object[] { WellKnownFolderName.ArchiveInbox, WellKnownFolderName.ArchiveMsgFolderRoot, "Inbox", "IPF.Note" },
            new object[] { WellKnownFolderName.ArchiveDeletedItems, WellKnownFolderName.ArchiveMsgFolderRoot, "Deleted Items", "IPF.Note" },
            new object[] { WellKnownFolderName.ArchiveRecoverableItemsRoot, WellKnownFolderName.ArchiveRoot, "Recoverable Items", null },
            new object[] { WellKnownFolderName.ArchiveRecoverableItemsDeletions, WellKnownFolderName.ArchiveRecoverableItemsRoot, "Deletions", null },
            new object[] { WellKnownFolderName.ArchiveRecoverableItemsVersions, WellKnownFolderName.ArchiveRecoverableItemsRoot, "Versions", null },
            new object[] { WellKnownFolderName.ArchiveRecoverableItemsPurges, WellKnownFolderName.ArchiveRecoverableItemsRoot, "Purges", null },
        };

        internal string Root { get; private set; }

        internal object Sync { get; private set; }

        private StandInStore(string root)
        {
            Root = root;
            Sync = new object();
        }

        /// <summary>
        /// The store folder for the host of a service URL, or a ServiceRequestException as from a
        /// server that cannot be reached.
        /// </summary>
        internal static StandInStore Resolve(Uri url)
        {
            if (url == null)
            {
                throw new ServiceLocalException("The Url property on the ExchangeService object must be set.");
            }

            string baseDir = Environment.GetEnvironmentVariable("EWS_STANDIN_DIR");
            string root = string.IsNullOrEmpty(baseDir) || string.IsNullOrEmpty(url.Host) ? null : Path.Combine(baseDir, url.Host.ToLowerInvariant());
            if (root == null || !Directory.Exists(root))
            {
                throw new ServiceRequestException("The request failed. Unable to connect to the remote server",
                    new WebException("Unable to connect to the remote server", WebExceptionStatus.ConnectFailure));
            }

            lock (stores_)
            {
                StandInStore store;
                if (!stores_.TryGetValue(root, out store))
                {
                    store = new StandInStore(root);
                    stores_[root] = store;
                }

                return store;
            }
        }

        internal static StandInStore ForFolder(string root)
        {
            lock (stores_)
            {
                StandInStore store;
                if (!stores_.TryGetValue(root, out store))
                {
                    store = new StandInStore(root);
                    stores_[root] = store;
                }

                return store;
            }
        }

        internal static T ReadJson<T>(string path) where T : class
        {
            if (!File.Exists(path))
            {
                return null;
            }

            return JsonConvert.DeserializeObject<T>(File.ReadAllText(path, Encoding.UTF8), JsonSettings);
        }

        internal static void WriteJson(string path, object value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string temp = path + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(value, JsonSettings), new UTF8Encoding(false));
            if (File.Exists(path))
            {
                File.Delete(path);
            }

            File.Move(temp, path);
        }

        internal StoreSettings Settings
        {
            get { return ReadJson<StoreSettings>(Path.Combine(Root, "store.json")) ?? new StoreSettings(); }
        }

        internal List<MailboxEntry> ReadMailboxes()
        {
            return ReadJson<List<MailboxEntry>>(Path.Combine(Root, "mailboxes.json")) ?? new List<MailboxEntry>();
        }

        internal MailboxEntry FindMailbox(string smtp)
        {
            return ReadMailboxes().FirstOrDefault(m => string.Equals(m.Smtp, smtp, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The listed mailbox, added to the list when the store creates mailboxes on first access;
        /// otherwise ErrorNonExistentMailbox.
        /// </summary>
        internal MailboxEntry GetMailbox(string smtp)
        {
            if (smtp == PublicFolders)
            {
                return new MailboxEntry { Smtp = PublicFolders, DisplayName = "Public folders" };
            }

            MailboxEntry entry = string.IsNullOrEmpty(smtp) ? null : FindMailbox(smtp);
            if (entry == null)
            {
                // Exchange answers ErrorNonExistentMailbox for any address that has no mailbox.
                // This stub does so only when the address is empty, has no "@", or
                // autoCreateMailboxes is false; any other unknown address is added to
                // mailboxes.json and gets its folders.
                if (string.IsNullOrEmpty(smtp) || !smtp.Contains("@") || !Settings.AutoCreateMailboxes)
                {
                    throw new ServiceResponseException(new ServiceResponse(ServiceError.ErrorNonExistentMailbox, NoMailboxMessage));
                }

                List<MailboxEntry> mailboxes = ReadMailboxes();
                entry = new MailboxEntry { Smtp = smtp.ToLowerInvariant(), DisplayName = smtp.Substring(0, smtp.IndexOf('@')) };
                mailboxes.Add(entry);
                WriteJson(Path.Combine(Root, "mailboxes.json"), mailboxes);
            }

            return entry;
        }

        internal string MailboxDir(string smtp)
        {
            return smtp == PublicFolders ? Path.Combine(Root, "public") : Path.Combine(Root, "mbx", smtp.ToLowerInvariant());
        }

        internal List<FolderRecord> ReadFolders(MailboxEntry mailbox)
        {
            string path = Path.Combine(MailboxDir(mailbox.Smtp), "folders.json");
            List<FolderRecord> folders = ReadJson<List<FolderRecord>>(path);
            bool changed = false;
            if (folders == null)
            {
                folders = new List<FolderRecord>();
                if (mailbox.Smtp == PublicFolders)
                {
                    return folders;
                }

                AddDistinguished(folders, distinguishedFolders_);
                changed = true;
            }

            if (mailbox.HasArchive && !folders.Any(f => f.WellKnown == WellKnownFolderName.ArchiveRoot.ToString()))
            {
                AddDistinguished(folders, archiveFolders_);
                changed = true;
            }

            if (changed)
            {
                WriteJson(path, folders);
            }

            return folders;
        }

        private static void AddDistinguished(List<FolderRecord> folders, object[][] definitions)
        {
            foreach (object[] definition in definitions)
            {
                string parentId = null;
                if (definition[1] != null)
                {
                    parentId = folders.First(f => f.WellKnown == definition[1].ToString()).Id;
                }

                folders.Add(new FolderRecord
                {
                    Id = Guid.NewGuid().ToString("N"),
                    ParentId = parentId,
                    DisplayName = (string)definition[2],
                    FolderClass = (string)definition[3],
                    WellKnown = definition[0].ToString()
                });
            }
        }

        internal void WriteFolders(MailboxEntry mailbox, List<FolderRecord> folders)
        {
            WriteJson(Path.Combine(MailboxDir(mailbox.Smtp), "folders.json"), folders);
        }

        private string ItemPath(MailboxEntry mailbox, string id)
        {
            return Path.Combine(MailboxDir(mailbox.Smtp), "items", id + ".json");
        }

        internal ItemRecord ReadItem(MailboxEntry mailbox, string id)
        {
            if (string.IsNullOrEmpty(id) || id.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return null;
            }

            return ReadJson<ItemRecord>(ItemPath(mailbox, id));
        }

        internal IEnumerable<ItemRecord> ReadItems(MailboxEntry mailbox)
        {
            string dir = Path.Combine(MailboxDir(mailbox.Smtp), "items");
            if (!Directory.Exists(dir))
            {
                yield break;
            }

            foreach (string file in Directory.GetFiles(dir, "*.json").OrderBy(f => f, StringComparer.Ordinal))
            {
                ItemRecord record = ReadJson<ItemRecord>(file);
                if (record != null)
                {
                    if (string.IsNullOrEmpty(record.Id))
                    {
                        record.Id = Path.GetFileNameWithoutExtension(file);
                    }

                    yield return record;
                }
            }
        }

        internal void WriteItem(MailboxEntry mailbox, ItemRecord record)
        {
            // Exchange reports the item's size as it holds the message itself. Here the size is
            // the UTF-8 length of this record serialized with a size of 0. The file written next
            // is a few bytes longer, since its size field then holds the count: a count of 1234
            // turns "size": 0 into "size": 1234, three bytes more.
            record.Size = 0;
            record.Size = Encoding.UTF8.GetByteCount(JsonConvert.SerializeObject(record, JsonSettings));
            WriteJson(ItemPath(mailbox, record.Id), record);
        }

        internal void DeleteItem(MailboxEntry mailbox, string id)
        {
            string path = ItemPath(mailbox, id);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        #region Ids

        internal static string MakeId(params string[] parts)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Join(":", parts)));
        }

        /// <summary>
        /// Splits an id made by MakeId; null when it is not one of ours or not of the expected kind.
        /// </summary>
        internal static string[] ParseId(string id, string kind, int count)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            try
            {
                string[] parts = Encoding.UTF8.GetString(Convert.FromBase64String(id)).Split(new[] { ':' }, count);
                return parts.Length == count && parts[0] == kind ? parts : null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        #endregion
    }

    /// <summary>
    /// Converts property values to and from their JSON form in the store.
    /// </summary>
    internal static class ValueCodec
    {
        internal static JToken Encode(object value)
        {
            if (value == null)
            {
                return JValue.CreateNull();
            }

            if (value is DateTime)
            {
                return new JValue(ToUtc((DateTime)value).ToString("o", CultureInfo.InvariantCulture));
            }

            if (value is TimeSpan)
            {
                return new JValue(((TimeSpan)value).ToString("c", CultureInfo.InvariantCulture));
            }

            if (value is byte[])
            {
                return new JValue(Convert.ToBase64String((byte[])value));
            }

            if (value is byte[][])
            {
                return new JArray(((byte[][])value).Select(b => Convert.ToBase64String(b ?? new byte[0])));
            }

            if (value is Enum)
            {
                return new JValue(value.ToString());
            }

            if (value is string || value is bool || value is int || value is long || value is double || value is float)
            {
                return new JValue(value);
            }

            if (value is EmailAddress)
            {
                EmailAddress address = (EmailAddress)value;
                JObject o = new JObject();
                if (address.Name != null) o["name"] = address.Name;
                if (address.Address != null) o["address"] = address.Address;
                if (address.RoutingType != null) o["routingType"] = address.RoutingType;
                return o;
            }

            if (value is EmailAddressCollection)
            {
                return new JArray(((EmailAddressCollection)value).Select(Encode));
            }

            if (value is MessageBody)
            {
                MessageBody body = (MessageBody)value;
                return new JObject { { "bodyType", body.BodyType.ToString() }, { "text", body.Text } };
            }

            if (value is StringList)
            {
                return new JArray(((StringList)value).Cast<object>().ToArray());
            }

            if (value is OccurrenceInfoCollection)
            {
                return new JArray(((OccurrenceInfoCollection)value).Select(o => new JObject
                {
                    { "itemId", o.ItemId == null ? null : o.ItemId.UniqueId },
                    { "start", Encode(o.Start) }, { "end", Encode(o.End) }, { "originalStart", Encode(o.OriginalStart) }
                }));
            }

            if (value is DeletedOccurrenceInfoCollection)
            {
                return new JArray(((DeletedOccurrenceInfoCollection)value).Select(o => new JObject { { "originalStart", Encode(o.OriginalStart) } }));
            }

            throw new ServiceValidationException(string.Format("The value of type {0} cannot be stored.", value.GetType().Name));
        }

        internal static object Decode(JToken token, Type type)
        {
            if (token == null || token.Type == JTokenType.Null)
            {
                return null;
            }

            Type underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (underlying == typeof(string))
            {
                return token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None, new JsonConverter[0]);
            }

            if (underlying == typeof(DateTime))
            {
                return ParseDate(token);
            }

            if (underlying == typeof(TimeSpan))
            {
                return TimeSpan.Parse((string)token, CultureInfo.InvariantCulture);
            }

            if (underlying == typeof(byte[]))
            {
                return Convert.FromBase64String((string)token);
            }

            if (underlying == typeof(byte[][]))
            {
                return token.Select(t => Convert.FromBase64String((string)t)).ToArray();
            }

            if (underlying.IsEnum)
            {
                return token.Type == JTokenType.Integer ? Enum.ToObject(underlying, (long)token) : Enum.Parse(underlying, (string)token, true);
            }

            if (underlying == typeof(bool) || underlying == typeof(int) || underlying == typeof(double) || underlying == typeof(long))
            {
                return token.ToObject(underlying);
            }

            if (underlying == typeof(EmailAddress))
            {
                if (token.Type == JTokenType.String)
                {
                    return new EmailAddress((string)token);
                }

                return new EmailAddress((string)token["name"], (string)token["address"], (string)token["routingType"]);
            }

            if (underlying == typeof(EmailAddressCollection))
            {
                EmailAddressCollection collection = new EmailAddressCollection();
                foreach (JToken t in token)
                {
                    collection.Add((EmailAddress)Decode(t, typeof(EmailAddress)));
                }

                return collection;
            }

            if (underlying == typeof(MessageBody))
            {
                if (token.Type == JTokenType.String)
                {
                    return new MessageBody(BodyType.Text, (string)token);
                }

                BodyType bodyType = token["bodyType"] == null ? BodyType.Text : (BodyType)Enum.Parse(typeof(BodyType), (string)token["bodyType"], true);
                return new MessageBody(bodyType, (string)token["text"]);
            }

            if (underlying == typeof(StringList))
            {
                return new StringList(token.Select(t => (string)t));
            }

            if (underlying == typeof(OccurrenceInfoCollection))
            {
                return new OccurrenceInfoCollection(token.Select(t => new OccurrenceInfo(
                    t["itemId"] == null ? null : new ItemId((string)t["itemId"]),
                    ParseDate(t["start"]), ParseDate(t["end"]), ParseDate(t["originalStart"]))));
            }

            if (underlying == typeof(DeletedOccurrenceInfoCollection))
            {
                return new DeletedOccurrenceInfoCollection(token.Select(t => new DeletedOccurrenceInfo(ParseDate(t["originalStart"]))));
            }

            return token.ToObject(underlying);
        }

        internal static Type TypeOf(MapiPropertyType mapiType)
        {
            switch (mapiType)
            {
                case MapiPropertyType.Binary: return typeof(byte[]);
                case MapiPropertyType.BinaryArray: return typeof(byte[][]);
                case MapiPropertyType.Boolean: return typeof(bool);
                case MapiPropertyType.Double: return typeof(double);
                case MapiPropertyType.Integer: return typeof(int);
                case MapiPropertyType.SystemTime: return typeof(DateTime);
                default: return typeof(string);
            }
        }

        /// <summary>
        /// A value given for an extended property, in the CLR type its MAPI type reads back as.
        /// </summary>
        internal static object Coerce(object value, MapiPropertyType mapiType)
        {
            if (value == null)
            {
                return null;
            }

            Type type = TypeOf(mapiType);
            if (type.IsInstanceOfType(value))
            {
                return value is DateTime ? (object)ToUtc((DateTime)value) : value;
            }

            if (value is Enum && (mapiType == MapiPropertyType.Integer || mapiType == MapiPropertyType.Double))
            {
                return Convert.ChangeType(Convert.ToInt64(value), type, CultureInfo.InvariantCulture);
            }

            if (type == typeof(string))
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }

            if (type == typeof(byte[]) || type == typeof(byte[][]))
            {
                throw new ServiceValidationException(string.Format("The value of type {0} doesn't fit the MAPI type {1}.", value.GetType().Name, mapiType));
            }

            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        internal static DateTime ParseDate(JToken token)
        {
            return ToUtc(DateTime.Parse((string)token, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal));
        }

        internal static DateTime ToUtc(DateTime value)
        {
            if (value.Kind == DateTimeKind.Utc)
            {
                return value;
            }

            return value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : DateTime.SpecifyKind(value, DateTimeKind.Utc);
        }
    }

    public class ServiceValidationException : ServiceLocalException
    {
        public ServiceValidationException(string message) : base(message) { }
    }
}
