using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using Brametra.DataAccess.Common;
using Brametra.DataAccess.IMAP;
using Brametra.DataAccess.LocalFS.XML;
using Xunit;

namespace Brametra.Tests
{
    /// <summary>
    /// The item rules copies rest on: the property bag as the XML and PST destinations write it
    /// and the PST connector reads it back through the item's schema, the unique id that the
    /// copier's destination cache is keyed by, and the read / submitted bits of the flags.
    /// </summary>
    public class CommonItemTests
    {
        /// <summary>
        /// This test uses the service only to create items of a given item class. The default
        /// config is enough for that.
        /// </summary>
        readonly ImapDataService imap_ = new ImapDataService(new ImapConfig());

        /// <summary>
        /// What the PST connector does with each saved property: look its element name up in the
        /// item's schema and parse it with that definition.
        /// </summary>
        static Dictionary<BrametraPropertyDefinition, object> LoadThroughSchema(BrametraItem item, string xml)
        {
            var document = new XmlDocument();
            document.LoadXml(xml);
            var loaded = new Dictionary<BrametraPropertyDefinition, object>();
            foreach (XmlNode node in document.DocumentElement.ChildNodes)
            {
                // The Attachments element has no schema definition, so it is not looked up.
                if (node.Name == "Attachments")
                {
                    continue;
                }
                BrametraPropertyDefinition definition;
                // Every other element name must resolve in this item's schema, or the test fails
                // naming the element.
                Assert.True(item.Schema.TryGetPropertyDefinition(node.Name, out definition), "not in the schema: " + node.Name);
                loaded[definition] = definition.CreateFromXmlNode(node);
            }
            return loaded;
        }

        [Fact]
        public void MessagePropertiesSurviveXmlSaveAndLoad()
        {
            // The subject holds <, &, quotes and "]]>", the last of which would end a CDATA
            // section early, so escaping of every XML special is exercised.
            BrametraItem message = imap_.CreateItem("IPM.Note");
            var sent = new DateTime(2024, 2, 29, 13, 45, 10, DateTimeKind.Utc);
            var values = new Dictionary<BrametraPropertyDefinition, object>
            {
                { BrametraItemSchema.Subject, "Q1 <draft> & \"notes\" ]]> end" },
                { BrametraItemSchema.Importance, BrametraImportance.High },
                { BrametraItemSchema.Size, 12345 },
                { BrametraItemSchema.IsReminderSet, true },
                { BrametraItemSchema.DateTimeSent, sent },
                { BrametraItemSchema.FlagStatus, BrametraFlagStatus.Flagged },
                { BrametraItemSchema.PercentComplete, 0.5 },
                { BrametraItemSchema.InReplyTo, "<id@x>" },
            };
            foreach (var pair in values)
            {
                message.SetProperty(pair.Key, pair.Value);
            }
            // A byte above 127 checks that the bytes come back exactly and are not treated as
            // text.
            message.SearchKey = new byte[] { 1, 2, 3, 250 };
            // The id contains '/' and '+', which the UniqueId comparison normalises.
            message.UniqueId = new BrametraUniqueId("AAk/x+y=");
            message.Body = new BrametraMessageBody("plain & text", "<p>html</p>");
            message.SetProperty(BrametraEmailMessageSchema.From, new BrametraEmailAddress("Ann", "ann@x.example", "SMTP"));
            message.IsRead = true;

            string xml = new BrametraItemToXmlConverter(null, false).Convert(message);
            var loaded = LoadThroughSchema(message, xml);

            foreach (var pair in values)
            {
                Assert.True(loaded.ContainsKey(pair.Key), "not saved: " + pair.Key.Name);
                // Assert.Equal on boxed values also compares types. The loader must return an int
                // for Size, a double for PercentComplete and the enum for Importance, not just
                // equal numbers.
                Assert.Equal(pair.Value, loaded[pair.Key]);
            }
            Assert.Equal(DateTimeKind.Utc, ((DateTime)loaded[BrametraItemSchema.DateTimeSent]).Kind);
            Assert.Equal(new byte[] { 1, 2, 3, 250 }, ((BrametraBinaryProperty)loaded[BrametraItemSchema.SearchKey]).Binary);
            Assert.Equal(message.UniqueId, loaded[BrametraItemSchema.UniqueId]);
            Assert.Equal(message.Body, loaded[BrametraItemSchema.Body]);
            Assert.Equal(message.ItemFlags, loaded[BrametraItemSchema.ItemFlags]);
            // The address is compared field by field: name and address only.
            var from = (BrametraEmailAddress)loaded[BrametraEmailMessageSchema.From];
            Assert.Equal("ann@x.example", from.Address);
            Assert.Equal("Ann", from.Name);
        }

        [Fact]
        public void ContactPropertiesAreAllKnownToTheContactSchema()
        {
            BrametraItem contact = imap_.CreateItem("IPM.Contact");
            contact.SetProperty(BrametraContactSchema.FileUnder, "Smith, Ann");
            contact.SetProperty(BrametraContactSchema.FileUnderId, BrametraFileUnderId.SurnameCommaGivenName);
            contact.SetProperty(BrametraContactSchema.NickName, "Annie");
            contact.SetProperty(BrametraContactSchema.Birthday, new DateTime(1980, 3, 7, 0, 0, 0, DateTimeKind.Utc));

            var loaded = LoadThroughSchema(contact, new BrametraItemToXmlConverter(null, false).Convert(contact));

            Assert.Equal("Smith, Ann", loaded[BrametraContactSchema.FileUnder]);
            Assert.Equal(BrametraFileUnderId.SurnameCommaGivenName, loaded[BrametraContactSchema.FileUnderId]);
            Assert.Equal("Annie", loaded[BrametraContactSchema.NickName]);
            Assert.Equal(new DateTime(1980, 3, 7), loaded[BrametraContactSchema.Birthday]);
        }

        [Theory]
        // The normalisation of '/', '+' and line breaks makes ids read back from a store equal
        // to the ones taken from the source.
        [InlineData("AAk/x+y=\r\n", "AAk_x_y=", true)]
        [InlineData("AAk/x+y=", "AAk_x_y=", true)]
        [InlineData("AAk/x+y=", "aak_x_y=", false)]
        [InlineData("AAk/x+y=", "AAk_x_y", false)]
        public void UniqueIdsMatchTheDestinationCache(string source, string stored, bool same)
        {
            // The stored form has '_' where the source has '/' and '+'.
            var document = new XmlDocument();
            document.LoadXml("<UniqueId>" + stored + "</UniqueId>");
            var fromStore = (BrametraUniqueId)BrametraItemSchema.UniqueId.CreateFromXmlNode(document.DocumentElement);
            // Because the cache is keyed by BrametraUniqueId, GetHashCode must agree with Equals,
            // or a lookup misses an equal id.
            var cache = new Dictionary<BrametraUniqueId, List<string>> { { fromStore, new List<string> { "dest" } } };
            // The cases show what the comparison accepts and rejects. A trailing CRLF is dropped.
            // Letter case still matters. A missing '=' padding makes the ids differ.
            var fromSource = new BrametraUniqueId(source);

            Assert.Equal(same, cache.ContainsKey(fromSource));
            Assert.Equal(same, fromSource == fromStore);
            Assert.Equal(!same, fromSource != fromStore);
            Assert.Equal(same, fromSource.Equals((object)fromStore));
            Assert.Equal(same, fromSource.Equals((BrametraUniqueId)fromStore.Clone()));
            // The == operator takes null on either side without throwing.
            Assert.False(fromSource == null);
            Assert.True((BrametraUniqueId)null == null);
        }

        [Fact]
        public void ReadAndSubmittedBitsKeepTheOtherFlags()
        {
            BrametraItem message = imap_.CreateItem("IPM.Note");
            // Draft and FromMe are set through the raw int property, so the setters below must
            // keep bits they did not set.
            message.SetProperty(BrametraItemSchema.ItemFlags, (int)(BrametraMessageFlags.Draft | BrametraMessageFlags.FromMe));

            // Setting Read and Submitted ORs in only their own bits.
            message.IsRead = true;
            message.IsSubmitted = true;
            Assert.Equal((int)(BrametraMessageFlags.Draft | BrametraMessageFlags.FromMe | BrametraMessageFlags.Read | BrametraMessageFlags.Submitted), message.ItemFlags);
            Assert.True(message.IsDraft && message.IsFromMe && message.IsRead && message.IsSubmitted);
            // No other flag gets set along the way.
            Assert.False(message.IsResend || message.IsUnmodified);

            // Clearing removes only the cleared bit; Draft and FromMe stay.
            message.IsRead = false;
            message.IsSubmitted = false;
            Assert.Equal((int)(BrametraMessageFlags.Draft | BrametraMessageFlags.FromMe), message.ItemFlags);
            Assert.False(message.IsRead || message.IsSubmitted);
        }
    }
}
