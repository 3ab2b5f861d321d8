using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using Newtonsoft.Json.Linq;

namespace Brametra.Tests
{
    /// <summary>
    /// Fills a stand-in Exchange store (layout: top comment of stubs/Microsoft.Exchange.WebServices/StandInStore.cs)
    /// the way a server would hold a mailbox: the distinguished folders, Inbox/Projects/2024, a mail with a file
    /// attachment in 2024, a plain mail in Inbox, a busy appointment in Calendar and a contact in Contacts.
    /// </summary>
    internal static class EwsStoreSeed
    {
        /// <summary>
        /// GUIDs used as setId by the extended properties below.
        /// </summary>
        private const string PsetidAppointment = "00062002-0000-0000-C000-000000000046";
        private const string PsetidAddress = "00062004-0000-0000-C000-000000000046";

        private static readonly string[][] distinguished_ =
        {
            new[] { "Root", null, "", null }, new[] { "MsgFolderRoot", "Root", "Top of Information Store", "IPF.Note" },
            new[] { "Inbox", "MsgFolderRoot", "Inbox", "IPF.Note" }, new[] { "Drafts", "MsgFolderRoot", "Drafts", "IPF.Note" },
            new[] { "SentItems", "MsgFolderRoot", "Sent Items", "IPF.Note" }, new[] { "DeletedItems", "MsgFolderRoot", "Deleted Items", "IPF.Note" },
            new[] { "Outbox", "MsgFolderRoot", "Outbox", "IPF.Note" }, new[] { "JunkEmail", "MsgFolderRoot", "Junk Email", "IPF.Note" },
            new[] { "Calendar", "MsgFolderRoot", "Calendar", "IPF.Appointment" }, new[] { "Contacts", "MsgFolderRoot", "Contacts", "IPF.Contact" },
            new[] { "Tasks", "MsgFolderRoot", "Tasks", "IPF.Task" }, new[] { "Notes", "MsgFolderRoot", "Notes", "IPF.StickyNote" },
            new[] { "Journal", "MsgFolderRoot", "Journal", "IPF.Journal" }, new[] { "RecoverableItemsRoot", "Root", "Recoverable Items", null },
            new[] { "RecoverableItemsDeletions", "RecoverableItemsRoot", "Deletions", null },
            new[] { "RecoverableItemsVersions", "RecoverableItemsRoot", "Versions", null },
            new[] { "RecoverableItemsPurges", "RecoverableItemsRoot", "Purges", null },
        };

        internal static void SeedMailbox(string url, string smtp)
        {
            // The store files sit under EwsRoot/host/mbx/smtp, so each host and each mailbox has
            // its own directory.
            string dir = Path.Combine(TestEnvironment.EwsRoot, new Uri(url).Host, "mbx", smtp);
            Dictionary<string, string> ids = new Dictionary<string, string>();
            JArray folders = new JArray();
            foreach (string[] f in distinguished_)
            {
                // Ids are generated on every call, so two seeded mailboxes share no folder or item
                // ids.
                ids[f[0]] = Guid.NewGuid().ToString("N");
                folders.Add(Folder(ids[f[0]], f[1] == null ? null : ids[f[1]], f[2], f[3], f[0]));
            }

            string projects = Guid.NewGuid().ToString("N");
            string year = Guid.NewGuid().ToString("N");
            // Projects sits under Inbox and 2024 under Projects, which EwsTests reads as the path
            // /Inbox/Projects/2024.
            folders.Add(Folder(projects, ids["Inbox"], "Projects", "IPF.Note", null));
            folders.Add(Folder(year, projects, "2024", "IPF.Note", null));
            // The items directory must exist before Item writes into it.
            Directory.CreateDirectory(Path.Combine(dir, "items"));
            File.WriteAllText(Path.Combine(dir, "folders.json"), folders.ToString());

            // The subject carries the SMTP address so each mailbox's report is distinct. The size
            // of 12 is the byte length of "1,2,3\n4,5,6\n" (5 + 1 + 5 + 1).
            Item(dir, year, "EmailMessage", "IPM.Note", new JObject
            {
                ["item:Subject"] = "Report for " + smtp,
                ["item:Body"] = new JObject { ["bodyType"] = "HTML", ["text"] = "<p>Quarterly numbers</p>" },
                ["message:From"] = Address("Carol", "carol@example.com"),
                ["message:ToRecipients"] = new JArray(Address("Alice", smtp), Address("Dave", "dave@example.com")),
                ["item:DateTimeSent"] = "2024-02-28T08:30:00.0000000Z",
                ["item:DateTimeReceived"] = "2024-02-28T08:31:00.0000000Z",
            }, new JArray(), new JArray(new JObject
            {
                ["id"] = "1", ["kind"] = "file", ["name"] = "numbers.csv", ["contentType"] = "text/csv",
                ["content"] = Convert.ToBase64String(Encoding.UTF8.GetBytes("1,2,3\n4,5,6\n")), ["size"] = 12
            }));
            // This item sets no DateTimeSent or DateTimeReceived. EwsTests expects
            // DateTimeReceived 2024-03-01T10:00, the created time Item writes.
            Item(dir, ids["Inbox"], "EmailMessage", "IPM.Note", new JObject
            {
                ["item:Subject"] = "Hello",
                ["item:Body"] = new JObject { ["bodyType"] = "Text", ["text"] = "plain hi" },
                ["message:From"] = Address("Dave", "dave@example.com"),
            }, new JArray(), new JArray());
            // Extended values are always strings, tagged with a type such as SystemTime, String or
            // Integer.
            Item(dir, ids["Calendar"], "Appointment", "IPM.Appointment", new JObject
            {
                ["item:Subject"] = "Standup",
                ["calendar:Start"] = "2024-03-05T09:00:00.0000000Z",
                ["calendar:End"] = "2024-03-05T09:15:00.0000000Z",
            }, new JArray(
                Ext(PsetidAppointment, 0x820D, "SystemTime", "2024-03-05T09:00:00.0000000Z"),
                Ext(PsetidAppointment, 0x820E, "SystemTime", "2024-03-05T09:15:00.0000000Z"),
                Ext(PsetidAppointment, 0x8208, "String", "Room 1"), Ext(PsetidAppointment, 0x8205, "Integer", "2")), new JArray());
            // The contact's e-mail address appears only in an extended property; EwsTests expects
            // it as Email1EmailAddress.
            Item(dir, ids["Contacts"], "Contact", "IPM.Contact", new JObject
            {
                ["item:Subject"] = "Erin Example",
                ["contacts:DisplayName"] = "Erin Example",
                ["contacts:GivenName"] = "Erin",
                ["contacts:Surname"] = "Example",
                ["contacts:CompanyName"] = "ACME",
                ["contacts:JobTitle"] = "Engineer",
            }, new JArray(Ext(PsetidAddress, 0x8083, "String", "erin@example.com")), new JArray());
        }

        /// <summary>
        /// Optional fields are left out, not written as null.
        /// </summary>
        private static JObject Folder(string id, string parentId, string name, string folderClass, string wellKnown)
        {
            JObject folder = new JObject { ["id"] = id, ["displayName"] = name };
            if (parentId != null) folder["parentId"] = parentId;
            if (folderClass != null) folder["folderClass"] = folderClass;
            if (wellKnown != null) folder["wellKnown"] = wellKnown;
            return folder;
        }

        private static JObject Address(string name, string address)
        {
            return new JObject { ["name"] = name, ["address"] = address, ["routingType"] = "SMTP" };
        }

        /// <summary>
        /// The property id is written as a number and the value under "v" as a string.
        /// </summary>
        private static JObject Ext(string setId, int id, string type, string value)
        {
            return new JObject { ["setId"] = setId, ["id"] = id, ["type"] = type, ["v"] = value };
        }

        /// <summary>
        /// The item's id is also its file name. Every item gets the same created and lastModified
        /// times.
        /// </summary>
        internal static void Item(string dir, string folderId, string kind, string itemClass, JObject props, JArray ext, JArray attachments)
        {
            string id = Guid.NewGuid().ToString("N");
            JObject item = new JObject
            {
                ["id"] = id, ["folderId"] = folderId, ["kind"] = kind, ["itemClass"] = itemClass,
                ["created"] = "2024-03-01T10:00:00.0000000Z", ["lastModified"] = "2024-03-01T10:05:00.0000000Z",
                ["props"] = props, ["ext"] = ext, ["attachments"] = attachments
            };
            File.WriteAllText(Path.Combine(dir, "items", id + ".json"), item.ToString());
        }
    }
}
