using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Brametra.DataAccess.Common;
using System.Diagnostics;
using System.Windows.Forms;

namespace Brametra.DataAccess.EDB
{
    class EdbDataService : BrametraDataService, IDisposable
    {
        private EdbConfig edbConfig_;
        private IntPtr edbFile_ = IntPtr.Zero;
        private const string kMailboxEnglishPrefix = "Mailbox - ";

        private Dictionary<uint, BrametraWellKnownFolderName> nidToWellknownName = new Dictionary<uint, BrametraWellKnownFolderName>();
        private Dictionary<BrametraWellKnownFolderName, uint> wellknownNameToNid = new Dictionary<BrametraWellKnownFolderName, uint>();

        private HashSet<BrametraPropertyDefinition> firstClassPropertySet_ = new HashSet<BrametraPropertyDefinition>();

        private bool stop_;
        private bool disposed;

        internal EdbDataService(EdbConfig config)
            : base(config)
        {
            edbConfig_ = config;
        }

        internal override BrametraFolderId NewBrametraFolderId(BrametraWellKnownFolderName folderName)
        {
            throw new NotImplementedException();
        }

        public override long TotalBytesReceived
        {
            get { throw new NotImplementedException(); }
            protected set { throw new NotImplementedException(); }
        }

        public override bool IsCloudEndpoint
        {
            get { return false; }
        }

        public override bool Connect()
        {
            return true;
        }

        public override bool Open()
        {
            // Retries the open until it succeeds or the error is rethrown.
            while (true)
            {
                try
                {
                    EdbNative.OpenEdbFile(edbConfig_.SessionLogPath, edbConfig_.FilePath, out edbFile_);
                    break;
                }
                catch (EdbException ee)
                {
                    // Only this one error code leads to the defragment prompt; any other error, or
                    // answering No, rethrows to the caller.
                    if (ee.ErrorCode == 0xFFFFFA7A &&
                        DialogResult.Yes == MessageBox.Show(
                        "Primary index is corrupt. The database must be defragmented.\r\nWould you like to defragment the database now?",
                        "Confirm", MessageBoxButtons.YesNo
                        ))
                    {
                        // Runs esentutl defragmentation on the file and waits for it to finish,
                        // then the loop retries the open; if the index is still corrupt the user
                        // is asked again, so the loop ends only on success, No, or another error.
                        Process.Start("esentutl", "-d \"" + edbConfig_.FilePath + "\"").WaitForExit();
                    }
                    else
                    {
                        throw;
                    }
                }
            }

            return true;
        }

        internal override void Clear(BrametraFolderId destFolderId)
        {
            throw new NotSupportedException();
        }

        private void SaveFolderIdFor(BrametraWellKnownFolderName wellknownName)
        {
            throw new NotImplementedException();
        }

        internal BrametraWellKnownFolderName? GetWellknownNameForId(EdbFolderId folderId)
        {
            return null;
        }

        internal override bool IsOpen()
        {
            return edbFile_ != IntPtr.Zero;
        }

        /// <summary>
        /// Throws once disposed; the handle is released only when one is held, so calling Close
        /// twice on an open service is harmless.
        /// </summary>
        public override void Close()
        {
            CheckDisposed();

            if (edbFile_ != IntPtr.Zero)
            {
                // The native call takes the handle by out, which lets it reset the field so IsOpen
                // reports false afterwards.
                EdbNative.CloseEdbFile(out edbFile_);
            }
        }

        public override void Stop()
        {
            stop_ = true;
        }

        internal override void SelectMailbox(BrametraMailbox mailbox)
        {
            throw new NotImplementedException();
        }

        public override BrametraMailbox OpenMailbox()
        {
            BrametraFindMailboxesResults mailboxes = FindMailboxes();
            // With neither an id nor a name configured, the first user mailbox is taken; an empty
            // list throws an index exception here.
            if (edbConfig_.MailboxId == null && String.IsNullOrEmpty(edbConfig_.MailboxName))
            {
                return mailboxes.Mailboxes[0];
            }

            foreach (EdbMailbox mailbox in mailboxes.Mailboxes)
            {
                // When an id is configured it alone decides the match and the name is ignored,
                // even for mailboxes whose name would match.
                if (edbConfig_.MailboxId != null)
                {
                    if (this.GetRawMailboxId(mailbox.Id) != this.GetRawMailboxId(edbConfig_.MailboxId))
                    {
                        continue;
                    }

                    return mailbox;
                }

                if (mailbox.Name == edbConfig_.MailboxName)
                {
                    return mailbox;
                }
            }

            throw new BrametraException("Source mailbox is not found!");
        }

        public override BrametraFindMailboxesResults FindMailboxes(IEnumerable<UserMailbox> names = null)
        {
            string[] mailboxes;
            EdbNative.FindMailboxes(edbFile_, out mailboxes);

            return this.ParseMailboxes(mailboxes);
        }

        /// <summary>
        /// Each string is one XML document holding Id and Name children; entries missing either
        /// value, or naming a system mailbox, are dropped, so TotalCount counts only kept mailboxes
        /// and everything comes back as a single page.
        /// </summary>
        private BrametraFindMailboxesResults ParseMailboxes(string[] mailboxes)
        {
            BrametraFindMailboxesResults results = new BrametraFindMailboxesResults();
            XmlDocument doc = new XmlDocument();

            foreach (string mailboxXml in mailboxes)
            {
                // One XmlDocument is reused; LoadXml replaces its previous content on each pass.
                doc.LoadXml(mailboxXml);

                XmlElement root = doc.DocumentElement;

                string name = null;
                string id = null;
                foreach (XmlNode node in root.ChildNodes)
                {
                    switch (node.Name)
                    {
                        case "Id":
                            id = node.InnerText;
                            break;

                        case "Name":
                            name = node.InnerText;
                            break;
                    }
                }

                if (!String.IsNullOrEmpty(name) && !String.IsNullOrEmpty(id) && !this.IsSystemMailbox(name))
                {
                    results.Mailboxes.Add(new EdbMailbox(this, new EdbMailboxId(id), name));
                }
            }

            results.TotalCount = results.Mailboxes.Count;
            results.NextPageOffset = null;
            results.MoreAvailable = false;

            return results;
        }

        // https://technet.microsoft.com/en-us/library/bb201684(v=exchg.141).aspx
        bool IsSystemMailbox(string name)
        {
            int index = 0;
            if (name.StartsWith(kMailboxEnglishPrefix))
            {
                index = kMailboxEnglishPrefix.Length;
            }

            var restPart = name.Substring(index);
            return
                restPart.StartsWith("/o=") ||
                restPart.StartsWith("SystemMailbox{") ||
                restPart.StartsWith("Online Archive - ") ||
                restPart.Equals("Discovery Search Mailbox") ||
                restPart.Equals("Microsoft Exchange Approval Assistant") ||
                restPart.Equals("Microsoft Exchange") ||
                restPart.Equals("Microsoft System Attendant") ||
                restPart.StartsWith("HealthMailbox") ||
                restPart.StartsWith("Personal Archive") ||
                restPart.StartsWith("In-Place Archive - HealthMailbox")
                ;
        }

        /// <summary>
        /// Pages through the child folders of a parent. The parent is addressed by its raw id, or
        /// by well-known name when the id is empty; one of the two must be set or ArgumentException
        /// is thrown.
        /// </summary>
        public override BrametraFindFoldersResults FindFolders(BrametraFolderId parentFolderId, BrametraSearchFilter searchFilter,
            BrametraFolderView view)
        {
            var edbParentFolderId = parentFolderId as EdbFolderId;
            string[] folders = null;

            bool moreAvailable = false;
            int nextPageOffset = 0;
            int totalCount = 0;

            var isEqualToFilter = searchFilter as BrametraSearchFilter.IsEqualTo;
            // Filtering folders by well-known name is not supported by this source.
            if (isEqualToFilter != null && isEqualToFilter.PropertyDefinition == BrametraFolderSchema.WellKnownFolderName)
            {
                throw new NotImplementedException();
            }

            if (String.IsNullOrEmpty(edbParentFolderId.Id))
            {
                if (!edbParentFolderId.WellknownFolderName.HasValue)
                {
                    throw new ArgumentException("parentFolderId is invalid.");
                }

                EdbNative.FindFolders(edbFile_, GetRawMailboxId(edbParentFolderId.Mailbox.Id), edbParentFolderId.WellknownFolderName.ToString(),
                    searchFilter == null ? "" : searchFilter.SaveToXml(), view.PageSize, view.Offset, out folders, out moreAvailable, out nextPageOffset, out totalCount);
            }
            else
            {
                EdbNative.FindFolders(edbFile_, GetRawMailboxId(edbParentFolderId.Mailbox.Id), edbParentFolderId.Id, 
                    searchFilter == null ? "" : searchFilter.SaveToXml(), view.PageSize, view.Offset, out folders, out moreAvailable, out nextPageOffset, out totalCount);
            }

            var findFolders = this.ParseFolders(edbParentFolderId.Mailbox, folders);

            findFolders.MoreAvailable = moreAvailable;
            // NextPageOffset is null whenever no more pages remain, so callers can stop on null
            // alone.
            findFolders.NextPageOffset = (moreAvailable == false ? null : (int?)nextPageOffset);

            findFolders.TotalCount = totalCount;

            return findFolders;
        }

        public override BrametraFolder FindFolder(BrametraFolderId parentFolderId, BrametraWellKnownFolderName? wellknownName, string displayName)
        {
            throw new NotImplementedException();
        }

        private BrametraFindFoldersResults ParseFolders(EdbMailbox mailbox, string[] folders)
        {
            BrametraFindFoldersResults results = new BrametraFindFoldersResults();
            XmlDocument doc = new XmlDocument();

            foreach (string item in folders)
            {
                doc.LoadXml(item);

                XmlNode folder = doc.DocumentElement;

                EdbFolder edbFolder = ParseFolderNode(folder, mailbox);
                if (edbFolder != null)
                {
                    results.Folders.Add(edbFolder);
                }
            }

            return results;
        }

        /// <summary>
        /// Folders without a name or id are skipped (null). A missing ContainerClass defaults to
        /// IPF.Note and missing counts become 0; a malformed number or boolean throws a format
        /// exception instead of being skipped.
        /// </summary>
        private EdbFolder ParseFolderNode(XmlNode node, EdbMailbox mailbox)
        {
            string displayName = null;
            string folderId = null;
            string folderClass = "IPF.Note";
            int? totalCount = null;
            int? unreadCount = null;
            var hasSubFolders = false;

            foreach (XmlNode folderNode in node.ChildNodes)
            {
                switch (folderNode.Name)
                {
                    case "FolderId":
                        folderId = folderNode.InnerText;
                        break;

                    case "Name":
                        displayName = folderNode.InnerText;
                        break;

                    case "ContainerClass":
                        folderClass = folderNode.InnerText;
                        break;

                    case "ContentCount":
                        totalCount = Int32.Parse(folderNode.InnerText);
                        break;

                    case "ContentUnreadCount":
                        unreadCount = Int32.Parse(folderNode.InnerText);
                        break;

                    case "HasSubfolders":
                        hasSubFolders = bool.Parse(folderNode.InnerText);
                        break;
                }
            }

            if (displayName != null && folderId != null)
            {
                EdbFolder folder = new EdbFolder(this, new EdbFolderId(this, mailbox, folderId));
                folder.DisplayName = displayName;
                folder.FolderClass = folderClass;
                folder.SetProperty(BrametraFolderSchema.TotalCount, totalCount ?? 0);
                folder.SetProperty(BrametraFolderSchema.UnreadCount, unreadCount ?? 0);
                folder.SetProperty(BrametraFolderSchema.HasSubfolders, hasSubFolders);

                return folder;
            }

            return null;
        }

        public override BrametraFindFoldersResults FindFolders(BrametraFolderId parentFolderId, BrametraFolderView view)
        {
            return this.FindFolders(parentFolderId, (BrametraSearchFilter)null, view);
        }

        private void SetFolderProperties(EdbFolder folder, string[] properties)
        {
        }

        internal override BrametraFindFoldersResults FindFolders(BrametraWellKnownFolderName parentFolderName, BrametraFolderView view)
        {
            throw new NotImplementedException();
        }

        internal override BrametraFindItemsResults<BrametraItem> FindItems(BrametraFolderId parentFolderId, BrametraSimpleSearchFilter simpleSearchFilter, BrametraItemView view)
        {
            BrametraSearchFilter searchFilter = simpleSearchFilter.BuildSearchFilter();
            return this.FindItems(parentFolderId, searchFilter, view);
        }

        public override BrametraFindItemsResults<BrametraItem> FindItems(BrametraFolderId parentFolderId, BrametraItemView view)
        {
            if (this.Config.SimpleSearchFilter != null)
            {
                return this.FindItems(parentFolderId, this.Config.SimpleSearchFilter, view);
            }
            else
            {
                return this.FindItems(parentFolderId, (BrametraSearchFilter)null, view);
            }
        }

        /// <summary>
        /// Same addressing rule as FindFolders; the base property set and the property names from
        /// the view decide which fields the native side returns for each item.
        /// </summary>
        internal BrametraFindItemsResults<BrametraItem> FindItems(BrametraFolderId parentFolderId, BrametraSearchFilter searchFilter, BrametraItemView view)
        {
            var edbParentFolderId = parentFolderId as EdbFolderId;
            string[] items = null;

            bool moreAvailable = false;
            int nextPageOffset = 0;
            int totalCount = 0;

            if (String.IsNullOrEmpty(edbParentFolderId.Id))
            {
                if (!edbParentFolderId.WellknownFolderName.HasValue)
                {
                    throw new ArgumentException("parentFolderId is invalid.");
                }

                EdbNative.FindItems(edbFile_, GetRawMailboxId(edbParentFolderId.Mailbox.Id), edbParentFolderId.WellknownFolderName.ToString(),
                    searchFilter == null ? "" : searchFilter.SaveToXml(), view.PropertySet.BasePropertySet, 
                    view.PropertySet.GetPropertiesNames(), view.PageSize, view.Offset, out items, out moreAvailable, out nextPageOffset, out totalCount);
            }
            else
            {
                EdbNative.FindItems(edbFile_, GetRawMailboxId(edbParentFolderId.Mailbox.Id), edbParentFolderId.Id,
                    searchFilter == null ? "" : searchFilter.SaveToXml(), view.PropertySet.BasePropertySet, 
                    view.PropertySet.GetPropertiesNames(), view.PageSize, view.Offset, out items, out moreAvailable, out nextPageOffset, out totalCount);
            }

            var findItems = this.ParseItems(items, edbParentFolderId.Mailbox);

            findItems.MoreAvailable = moreAvailable;
            findItems.NextPageOffset = (moreAvailable == false ? null : (int?)nextPageOffset);

            findItems.TotalCount = totalCount;

            return findItems;
        }

        private BrametraFindItemsResults<BrametraItem> ParseItems(string[] items, EdbMailbox mailbox)
        {
            BrametraFindItemsResults<BrametraItem> results = new BrametraFindItemsResults<BrametraItem>();
            XmlDocument doc = new XmlDocument();

            foreach (string item in items)
            {
                doc.LoadXml(item);
                XmlNode msg = doc.DocumentElement;

                var edbItem = ParseMessageNode(msg, mailbox);
                if (edbItem != null)
                {
                    results.Items.Add(edbItem);
                }
            }

            return results;
        }

        /// <summary>
        /// Builds a typed item from one item XML node. Unknown item classes give null and the item
        /// is skipped, but an unknown property element on a known class throws, so every returned
        /// property must be defined in the matching schema.
        /// </summary>
        private EdbItem ParseMessageNode(XmlNode node, EdbMailbox mailbox)
        {
            EdbItem item = CreateItem(node, mailbox);
            if (item == null)
            {
                return null;
            }

            string nodeName = null;

            BrametraPropertyDefinition property = null;
            BrametraItemSchema itemSchema = DetermineItemSchema(item);

            foreach (XmlNode pnode in node.ChildNodes)
            {
                // These two nodes are already used to create the item and its id, so they are not
                // set as properties.
                if (pnode.Name == "MessageId" || pnode.Name == "FolderId")
                {
                    continue;
                }

                nodeName = pnode.Name;
                if (nodeName == "Attachments")
                {
                    item.Attachments.LoadFromXmlNode(pnode);
                }
                else if (itemSchema.TryGetPropertyDefinition(nodeName, out property))
                {
                    object instance = property.CreateFromXmlNode(pnode);
                    IBrametraOwnedProperty ownedInstance = instance as IBrametraOwnedProperty;
                    if (ownedInstance != null)
                    {
                        // Owned values such as member lists are linked back to their item before
                        // being stored.
                        ownedInstance.Owner = item;
                    }

                    item.SetProperty(property, instance);
                }
                else
                {
                    throw new Exception("Property " + nodeName + " not found");
                }
            }

            return item;
        }

        /// <summary>
        /// ItemClass and MessageId must be present; a missing node causes a null reference
        /// exception rather than a skip.
        /// </summary>
        private EdbItem CreateItem(XmlNode node, EdbMailbox mailbox)
        {
            var itemClassNode = node.SelectSingleNode("ItemClass");
            var messageIdNode = node.SelectSingleNode("MessageId");
            return this.CreateItem(itemClassNode.InnerText, mailbox, messageIdNode.InnerText);
        }

        private void GetItemProperties(uint nid, BrametraPropertySet propertySet, out string[] properties)
        {
            throw new NotImplementedException("Not implemented yet.");
        }

        private void SetItemProperties(EdbItem item, string[] properties)
        {
            throw new NotImplementedException("Not implemented yet.");
        }

        /// <summary>
        /// More specific types are tested first; meeting messages are presumably subtypes of the
        /// email type, and with the order reversed they would get the plain email schema.
        /// </summary>
        private BrametraItemSchema DetermineItemSchema(EdbItem item)
        {
            if (item is EdbMeetingRequest)
            {
                return BrametraMeetingRequestSchema.Instance;
            }
            else if (item is EdbMeetingResponse)
            {
                return BrametraMeetingResponseSchema.Instance;
            }
            else if (item is EdbMeetingCancellation)
            {
                return BrametraMeetingCancellationSchema.Instance;
            }
            else if (item is EdbStickyNote)
            {
                return BrametraStickyNoteSchema.Instance;
            }
            else if (item is EdbActivity)
            {
                return BrametraActivitySchema.Instance;
            }
            else if (item is EdbEmailMessage)
            {
                return BrametraEmailMessageSchema.Instance;
            }
            else if (item is EdbContact)
            {
                return BrametraContactSchema.Instance;
            }
            else if (item is EdbContactGroup)
            {
                return BrametraContactGroupSchema.Instance;
            }
            else if (item is EdbAppointment)
            {
                return BrametraAppointmentSchema.Instance;
            }
            else if (item is EdbTask)
            {
                return BrametraTaskSchema.Instance;
            }
            else
            {
                return BrametraItemSchema.Instance;
            }
        }

        /// <summary>
        /// Maps an item class to its typed item. Voicemail, journal, configuration and any unlisted
        /// class give null, so those items never reach migration. Matching is exact and
        /// case-sensitive.
        /// </summary>
        private EdbItem CreateItem(string itemClass, EdbMailbox mailbox, string id)
        {
            var edbItemId = new EdbItemId(mailbox, id);
            switch (itemClass)
            {
                case "IPM.Note":
                case "IPM.Note.SMIME.MultipartSigned":
                case "REPORT.IPM.Note.IPNRN":
                case "REPORT.IPM.Note.IPNNRN":
                case "REPORT.IPM.Note.DR":
                case "REPORT.IPM.Note.NDR":
                    return new EdbEmailMessage(this, edbItemId);

                case "IPM.Activity":
                    return new EdbActivity(this, edbItemId);

                case "IPM.Contact":
                    return new EdbContact(this, edbItemId);

                case "IPM.DistList":
                    return new EdbContactGroup(this, edbItemId);

                case "IPM.Appointment":
                    return new EdbAppointment(this, edbItemId);

                case "IPM.Appointment.MOC.VoiceMail":
                    break;

                case "IPM.Schedule.Meeting.Request":
                    return new EdbMeetingRequest(this, edbItemId);

                case "IPM.Schedule.Meeting.Canceled":
                    return new EdbMeetingCancellation(this, edbItemId);

                case "IPM.Schedule.Meeting.Resp.Pos":
                case "IPM.Schedule.Meeting.Resp.Tent":
                case "IPM.Schedule.Meeting.Resp.Neg":
                    return new EdbMeetingResponse(this, edbItemId);

                case "IPM.StickyNote":
                    return new EdbStickyNote(this, edbItemId);

                case "IPM.Microsoft.Journal":
                    break;

                case "IPM.Task":
                    return new EdbTask(this, edbItemId);

                // Configuration
                case "IPM.Configuration.RssRule":
                case "IPM.Configuration.ConversationPrefs":
                case "IPM.Configuration.TCPrefs":
                case "IPM.Microsoft.MigrationStatus":
                case "IPM.ExtendedRule.Message":
                case "IPM.RuleOrganizer":
                case "IPM.Configuration.Calendar":
                case "IPM.Configuration.AvailabilityOptions":
                case "IPM.Configuration.WorkHours":
                case "IPM.Configuration.ContactPrefs":
                case "IPM.MessageManager":
                case "IPM.Configuration.Autocomplete":
                case "IPM.SchedulePlus.ExpansionData":
                case "IPM.Microsoft.PendingChange.MigrateFlags":
                case "IPM.Microsoft.PendingChange.MigrateLabels":
                case "IPM.Microsoft.PendingChange.MigrateCategoriesList":
                case "IPM.Microsoft.FolderDesign.NamedView":
                case "IPM.Configuration.Inference.PeopleModel":
                case "IPM.Configuration.CategoryList":
                case "IPM.Configuration.ExtensionMasterTable":
                case "IPM.Configuration.TableViewPreviewPrefs":
                case "IPM.Microsoft.ContactLink.TimeStamp":
                    return null;

                default:
                    break;
            }
            return null;
        }

        internal override BrametraFindItemsResults<BrametraItem> FindItems(BrametraWellKnownFolderName parentFolderName, BrametraSimpleSearchFilter simpleSearchFilter, BrametraItemView view)
        {
            throw new NotImplementedException();
        }

        internal override BrametraFindItemsResults<BrametraItem> FindItems(BrametraWellKnownFolderName parentFolderName, BrametraItemView view)
        {
            throw new NotImplementedException();
        }

        public override BrametraFolder CreateFolder(string displayName, string folderClass, BrametraWellKnownFolderName? wellKnownFolderName,
                                       BrametraFolderId parentFolderId)
        {
            throw new NotSupportedException();
        }

        internal override BrametraFolder CreateFolder(BrametraWellKnownFolderName wellknownFolderName, BrametraFolderId parentFolderId)
        {
            throw new NotSupportedException();
        }

        public override List<BrametraItem> BindToItems(IEnumerable<BrametraItem> items, BrametraPropertySet propertySet)
        {
            List<BrametraItem> edbItems = new List<BrametraItem>();
            foreach (BrametraItem item in items)
            {
                edbItems.Add(this.BindToItem(item, propertySet));
            }

            return edbItems;
        }

        /// <summary>
        /// Copy items between folders
        /// </summary>
        public override void CopyItems(IEnumerable<BrametraItem> items, BrametraFolderId destFolderId)
        {
            // Connection failures always stop the copy; other errors are reported and skipped only
            // when SkipOverSavingErrors is set, and in that case OnItemSaved is not raised for the
            // failed item.
            foreach (BrametraItem item in items)
            {
                try
                {
                    item.Copy(destFolderId);

                    if (this.OnItemSaved != null)
                    {
                        this.OnItemSaved(item.Size);
                    }
                }
                catch (BrametraConnectionException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    if (this.Config.SkipOverSavingErrors)
                    {
                        this.OnSavingItemFailed(ex, item, "Cannot save an item");
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Delete items
        /// </summary>
        public override void DeleteItems(IEnumerable<BrametraItemId> itemIds, BrametraDeleteMode deleteMode)
        {
            throw new NotSupportedException("DeleteItems is not supported for EDB data service.");
        }

        /// <summary>
        /// Every attachment must be an EdbFileAttachment owned by an item with an EdbItemId, or the
        /// cast throws. Content arrives base64-encoded; for example "AQID" decodes to the three
        /// bytes 1, 2, 3.
        /// </summary>
        internal override void LoadAttachments(IEnumerable<BrametraAttachment> attachments)
        {
            foreach (EdbFileAttachment attachment in attachments)
            {
                string encoded;
                EdbNative.LoadAttachmentContent(edbFile_, GetRawMailboxId(((EdbItemId)attachment.Owner.Id).Mailbox.Id), ((EdbAttachmentId)attachment.Id).Id, out encoded);

                attachment.Content = Convert.FromBase64String(encoded);
                attachment.IsInlineAttachmentInRtfMessage();
            }
        }

        /// <summary>
        /// The failedItems set is not filled here; an attachment error in any item ends the whole
        /// loop.
        /// </summary>
        internal override void LoadAttachments(List<BrametraItem> items, HashSet<BrametraItem> failedItems)
        {
            foreach (BrametraItem item in items)
            {
                item.LoadAttachments();
            }
        }

        internal override void DeleteFolder(BrametraFolderId folderId, BrametraDeleteMode deleteMode)
        {
            throw new NotSupportedException("DeleteFolder is not supported for EDB data service.");
        }

        internal override void EmptyFolder(BrametraFolderId folderId, BrametraDeleteMode deleteMode, bool deleteSubFolders)
        {
            throw new NotSupportedException("EmptyFolder is not supported for EDB data service.");
        }

        /// <summary>
        /// Reloads the item with the requested properties; the returned object is a newly parsed
        /// item, and it is null when the class is one that CreateItem skips.
        /// </summary>
        internal override BrametraItem BindToItem(BrametraItem item, BrametraPropertySet propertySet)
        {
            EdbItemId edbItemId = item.Id as EdbItemId;
            string xml = null;
            EdbNative.GetItem(edbFile_, GetRawMailboxId(edbItemId.Mailbox.Id), edbItemId.Id, propertySet.BasePropertySet, propertySet.GetPropertiesNames(), out xml);

            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(xml);
            }
            catch (Exception)
            {
                throw;
            }

            return this.ParseMessageNode(doc.DocumentElement, edbItemId.Mailbox);
        }

        /// <summary>
        /// Sorts the property fragments before wrapping them in one root so log output is stable
        /// between runs.
        /// </summary>
        private void LogDebug(string[] properties)
        {
            if (this.Logger == null)
            {
                return;
            }

            List<string> propertyList = new List<string>();
            foreach (string property in properties)
            {
                propertyList.Add(property);
            }

            propertyList.Sort();

            string xml = "<Root>" + String.Join("", propertyList.ToArray()) + "</Root>";

            this.Logger.AddTextToLog("---------------------------------------------------\n");
            this.Logger.AddTextToLog(this.FormatXml(xml));
            this.Logger.AddTextToLog("\n");
        }

        /// <summary>
        /// Save item
        /// </summary>
        internal override void SaveItem(BrametraItem item, BrametraFolderId destFolderId)
        {
            throw new NotSupportedException("SaveItem is not supported for EDB data service.");
        }

        /// <summary>
        /// Falls back to the raw text when the string is not well-formed XML, so logging never
        /// throws here.
        /// </summary>
        private string FormatXml(string xml)
        {
            try
            {
                return XDocument.Parse(xml).ToString();
            }
            catch (Exception)
            {
                return xml;
            }
        }

        internal override BrametraItem CopyItem(BrametraItem item, BrametraFolderId destFolderId)
        {
            throw new NotSupportedException("CopyItem is not supported for EDB data service.");
        }

        internal override BrametraItem MoveItem(BrametraItem item, BrametraFolderId destFolderId)
        {
            throw new NotSupportedException("MoveItem is not supported for EDB data service.");
        }

        internal override void DeleteItem(BrametraItem item, BrametraDeleteMode deleteMode)
        {
            throw new NotSupportedException("DeleteItem is not supported for EDB data service.");
        }

        public override BrametraItem CreateItem(string itemClass)
        {
            throw new NotSupportedException("Cannot create an item.");
        }

        internal void SaveAttachmentToFile(EdbItemId brametraItemId, EdbAttachmentId Id, string fileName)
        {
            throw new NotImplementedException("Not implemented yet.");
        }

        private string GetRawMailboxId(BrametraMailboxId id)
        {
            return ((EdbMailboxId)id).Id;
        }

        /// <summary>
        /// A folder without a class is never read. IPF.Note folders are skipped only for the two
        /// sync folder names; the listed classes hold configuration or cached contacts rather than
        /// user data.
        /// </summary>
        internal override bool SkipFolderToRead(string folderClass, string displayName, BrametraWellKnownFolderName? wellKnownFolderName)
        {
            if (folderClass == null)
            {
                return true;
            }

            switch (folderClass)
            {
                case "IPF.Note":
                    if (displayName == "Sync Issues" || displayName == "SmsAndChatsSync")
                    {
                        return true;
                    }
                    break;

                case "IPF.Configuration":
                case "IPF.Contact.MOC.QuickContacts":
                case "IPF.Contact.MOC.ImContactList":
                case "IPF.Contact.GalContacts":
                case "IPF.Contact.RecipientCache":
                case "IPF.Note.SocialConnector.FeedItems":
                case "IPF.Note.OutlookHomepage":
                    return true;
            }

            return false;
        }

        internal override bool SkipFolderToSave(BrametraFolderId parentFolderId, string folderClass, string displayName, BrametraWellKnownFolderName? wellKnownFolderName)
        {
            return false;
        }

        internal override bool SkipItemToSave(string itemClass)
        {
            return false;
        }

        internal override bool CanFolderBeCleared(BrametraFolder folder)
        {
            return false;
        }

        internal override bool CanFolderBeDeleted(BrametraFolder folder)
        {
            return false;
        }

        #region IDisposable Members

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~EdbDataService()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Dispose and the finalizer both close the native handle; the flag makes a second call do
        /// nothing. Close runs before the flag is set because Close throws once disposed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            this.Close();

            disposed = true;
        }

        protected void CheckDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().ToString());
            }
        }

        #endregion
    }
}
