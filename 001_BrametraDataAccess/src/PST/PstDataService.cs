using Brametra.BusinessLogic;
using Brametra.DataAccess.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Brametra.DataAccess.PST
{
    /// <summary>
    /// Destination and source service backed by one Outlook data file. The native handle pstFile_
    /// is zero while closed; nidsCache_ keeps the last folder's item list so paging does not rescan
    /// the file.
    /// </summary>
    internal class PstDataService : BrametraDataService, IDisposable, IDestDataService
    {
        private string storageName_ = "Scram Exchange Recovery";
        private nint pstFile_ = IntPtr.Zero;
        private PstConfig pstConfig_;
        private CopyingProgressInformation pi_;
        private Dictionary<uint, BrametraWellKnownFolderName> nidToWellknownName = new Dictionary<uint, BrametraWellKnownFolderName>();
        private Dictionary<BrametraWellKnownFolderName, uint> wellknownNameToNid = new Dictionary<BrametraWellKnownFolderName, uint>();
        private bool stop_;
        private HashSet<BrametraPropertyDefinition> firstClassPropertySet_ = new HashSet<BrametraPropertyDefinition>();
        private TimeSpan writingElapsedTime_; // time used to store items into pst-file.
        private TimeSpan flushingElapsedTime_; // time to work of the Flush function.
        private NidsCache nidsCache_ = new NidsCache();
        private bool disposed;
        private readonly static Encoding _utf8Encoder = new UTF8Encoding(false, false);

        internal PstDataService(PstConfig config, CopyingProgressInformation pi = null)
            : base(config)
        {
            pstConfig_ = config;

            if (!String.IsNullOrEmpty(pstConfig_.Username))
            {
                // The storage name is the part of the user name after the last backslash. It also
                // names the file when only a folder path is configured.
                storageName_ = StringUtils.GetLastPartOf(pstConfig_.Username, new[] { '\\' });

                if (String.IsNullOrEmpty(pstConfig_.FilePath) && !String.IsNullOrEmpty(pstConfig_.FolderPath))
                    pstConfig_.FilePath = Path.Combine(pstConfig_.FolderPath, storageName_ + ".pst");
            }

            pi_ = pi;
        }

        internal override BrametraFolderId NewBrametraFolderId(BrametraWellKnownFolderName folderName)
        {
            return new PstFolderId(this, folderName);
        }

        public override bool IsCloudEndpoint => false;

        public override bool Connect()
        {
            return true;
        }

        private NetworkConnection _networkConnection = new NetworkConnection();
        public override bool Open()
        {
            if (!String.IsNullOrEmpty(pstConfig_.NetworkPath))
            {
                _networkConnection.AddConnection(pstConfig_.NetworkPath, new System.Net.NetworkCredential(pstConfig_.NetworkUsername, pstConfig_.NetworkPassword, pstConfig_.NetworkDomain), Logger);
            }

            nidsCache_.Clear();
            stop_ = false;

            // The cache reset and stop flag are cleared even when the file is already open. Only
            // the file setup below is skipped.
            if (IsOpen())
                return true;


            // ClearDestination deletes an existing file before the create check, so together with
            // CreateIfNotExist the file starts empty.
            if (pstConfig_.ClearDestination && File.Exists(pstConfig_.FilePath))
                File.Delete(pstConfig_.FilePath);

            if (pstConfig_.CreateIfNotExist && !File.Exists(pstConfig_.FilePath))
            {
                // The file is created and closed at once, then reopened below with the configured
                // read-only flag and password. This keeps a single open path for new and existing
                // files.
                PstNative.CreatePstFile(
                    pstConfig_.SessionLogPath,
                    Logger.Level.ToString(),
                    pstConfig_.FilePath,
                    String.IsNullOrEmpty(pstConfig_.StorageName) ? storageName_ : pstConfig_.StorageName,
                    out pstFile_);

                PstNative.ClosePstFile(out pstFile_);
            }

            if (!pstConfig_.ReadOnly)
            {
                CreateReadMeFile(Path.GetDirectoryName(pstConfig_.FilePath));

                // remove the read-only attribute IF IS IT.
                File.SetAttributes(
                    pstConfig_.FilePath,
                    File.GetAttributes(pstConfig_.FilePath) & ~FileAttributes.ReadOnly);
            }

            PstNative.SetTempDir(FileUtils.GetBrametraTempDir());

            PstNative.OpenPstFile(
                pstConfig_.SessionLogPath,
                Logger.Level.ToString(),
                pstConfig_.FilePath,
                pstConfig_.ReadOnly,
                pstConfig_.PstPassword,
                out pstFile_);

            // Well-known folder nids are captured once per open. Folders absent from the file are
            // simply not mapped, because a zero nid or an error is ignored in SaveFolderIdFor.
            SaveFolderIdFor(BrametraWellKnownFolderName.Calendar);
            SaveFolderIdFor(BrametraWellKnownFolderName.Contacts);
            SaveFolderIdFor(BrametraWellKnownFolderName.DeletedItems);
            SaveFolderIdFor(BrametraWellKnownFolderName.Drafts);
            SaveFolderIdFor(BrametraWellKnownFolderName.Inbox);
            SaveFolderIdFor(BrametraWellKnownFolderName.Journal);
            SaveFolderIdFor(BrametraWellKnownFolderName.Notes);
            SaveFolderIdFor(BrametraWellKnownFolderName.Outbox);
            SaveFolderIdFor(BrametraWellKnownFolderName.SentItems);
            SaveFolderIdFor(BrametraWellKnownFolderName.Tasks);
            SaveFolderIdFor(BrametraWellKnownFolderName.JunkEmail);
            SaveFolderIdFor(BrametraWellKnownFolderName.HistoricalItems);
            SaveFolderIdFor(BrametraWellKnownFolderName.RecoverableItemsRoot);
            SaveFolderIdFor(BrametraWellKnownFolderName.ArchiveMsgFolderRoot);
            SaveFolderIdFor(BrametraWellKnownFolderName.ArchiveRecoverableItemsRoot);

            return true;
        }

        private void CreateReadMeFile(string folderPath)
        {
            if (pstConfig_.CreateReadmeFile)
                File.WriteAllText(Path.Combine(folderPath, "readme.txt"), readmeFileText);
        }

        private const string readmeFileText = 
"The PST files in this directory contain the backups of your mailboxes.\n\nWe do not recommend opening the PST files in other programs such as Outlook, because Outlook will modify the PST and break our indexing and caching.\n\nInstead, to open one of your backup PST files, use this procedure:\n\n1. Copy the PST to a temporary location\n2. Turn off read-only on the temporary location\n3. Open the PST from the temporary location\n\nTo maintain the integrity of your backups, it is important not to open the PST files directly.\n";

        public override long GetDataSize()
        {
            if (File.Exists(pstConfig_.FilePath))
                return new FileInfo(pstConfig_.FilePath).Length;

            return 0;
        }

        internal override void Clear(BrametraFolderId destFolderId)
        {

        }

        private void SaveFolderIdFor(BrametraWellKnownFolderName wellknownName)
        {
            try
            {
                uint wellKnownNid;
                PstNative.GetWellknownFolderNid(pstFile_, wellknownName, out wellKnownNid);

                if (wellKnownNid != 0)
                {
                    // Dictionary.Add throws on a duplicate key. A second Open on a closed instance
                    // reaches this line again, and the catch below swallows the duplicate so the
                    // first mapping stays.
                    nidToWellknownName.Add(wellKnownNid, wellknownName);
                    wellknownNameToNid.Add(wellknownName, wellKnownNid);
                }
            }
            catch
            {
            }
        }

        internal BrametraWellKnownFolderName? GetWellknownNameForId(PstFolderId folderId)
        {
            BrametraWellKnownFolderName wellknownName;

            if (nidToWellknownName.TryGetValue(folderId.Nid, out wellknownName))
                return wellknownName;

            return null;
        }

        internal override bool IsOpen()
        {
            return pstFile_ != IntPtr.Zero;
        }

        /// <summary>
        /// Closing marks the file read-only and logs the accumulated flush and write times.
        /// </summary>
        public override void Close()
        {
            CheckDisposed();

            if (pstFile_ != IntPtr.Zero)
            {
                PstNative.ClosePstFile(out pstFile_);

                File.SetAttributes(pstConfig_.FilePath, FileAttributes.ReadOnly);

                Logger.LogDebug($"Total flushing elapsed time: {flushingElapsedTime_}");
                Logger.LogDebug($"Total writing elapsed time: {writingElapsedTime_}");
            }
        }

        public override void Stop()
        {
            stop_ = true;
        }

        public override BrametraMailbox OpenMailbox()
        {
            // A data file always exposes exactly one mailbox, named after the stored storage name.
            return FindMailboxes().Mailboxes[0];
        }

        public override BrametraFindMailboxesResults FindMailboxes(IEnumerable<UserMailbox> names = null)
        {
            var results =
                new BrametraFindMailboxesResults
                {
                    TotalCount = 1,
                    NextPageOffset = 1,
                    MoreAvailable = false
                };

            string storageName = null;
            PstNative.GetStorageName(pstFile_, out storageName);
            results.Mailboxes.Add(new PstMailbox(this, storageName));

            return results;
        }

        public override BrametraFindFoldersResults FindFolders(BrametraFolderId parentFolderId, BrametraSearchFilter searchFilter, BrametraFolderView view)
        {
            var findFoldersResults = new BrametraFindFoldersResults();

            uint[] folderNids = null;
            bool moreAvailable = false;
            int offset = 0;
            int totalCount = 0;

            BrametraSearchFilter.IsEqualTo property;

            // A lookup by well-known name is answered from the map built at open, without a native
            // search. An unmapped name yields zero folders.
            if ((property = searchFilter as BrametraSearchFilter.IsEqualTo) != null && property.PropertyDefinition == BrametraFolderSchema.WellKnownFolderName)
            {
                moreAvailable = false;

                uint nid = 0;
                if (wellknownNameToNid.TryGetValue((BrametraWellKnownFolderName)property.Value, out nid))
                {
                    folderNids = new uint[] { nid };
                    totalCount = 1;
                }
            }
            else
            {
                PstNative.FindFolders(
                    pstFile_,
                    ((PstFolderId)parentFolderId).Nid,
                    searchFilter == null ? "" : searchFilter.SaveToXml(),
                    view.PageSize,
                    view.Offset,
                    out folderNids,
                    out moreAvailable,
                    out offset,
                    out totalCount);
            }

            findFoldersResults.MoreAvailable = moreAvailable;
            // NextPageOffset is null whenever no further page exists.
            findFoldersResults.NextPageOffset = !moreAvailable ? (int?)null : offset;
            findFoldersResults.TotalCount = totalCount;

            if (folderNids != null)
            {
                foreach (var folderNid in folderNids)
                {
                    var folder = new PstFolder(this, new PstFolderId(this, folderNid));
                    string[] properties;

                    if (view.PropertySet != null)
                    {
                        PstNative.GetFolderProperties(pstFile_, folderNid, view.PropertySet.BasePropertySet, view.PropertySet.GetPropertiesNames(), out properties);

                        SetFolderProperties(folder, properties);

                        string displayName = folder.Contains(BrametraFolderSchema.DisplayName) ? folder.DisplayName : "";

                        // A folder with no display name is dropped only when the caller asked for
                        // the display name and the folder is not a well-known folder.
                        if (view.PropertySet.Contains(BrametraFolderSchema.DisplayName) && String.IsNullOrEmpty(displayName))
                        {
                            if (folder.WellKnownFolderName == null)
                                continue;
                        }
                    }

                    if (pstConfig_.SkipHistoricalItems && folder.WellKnownFolderName == BrametraWellKnownFolderName.HistoricalItems)
                        continue;

                    // Skip archive and recoverable items folders
                    if (pstConfig_.RestoreFolderMappingOptions != null && parentFolderId.WellknownFolderName != null && parentFolderId.WellknownFolderName == BrametraWellKnownFolderName.MsgFolderRoot)
                    {
                        var wellknownName = folder.WellKnownFolderName;
                        var displayName = folder.Contains(BrametraFolderSchema.DisplayName) ? folder.DisplayName : "";
                        if (!pstConfig_.RestoreFolderMappingOptions.RestoreHistoricalItems &&
                            (wellknownName == BrametraWellKnownFolderName.HistoricalItems ||
                            (wellknownName == null && displayName == HistoricalItemsFolderName)))
                            continue;

                        if (!pstConfig_.RestoreFolderMappingOptions.RestoreRecoverableItems
                            && (wellknownName == BrametraWellKnownFolderName.RecoverableItemsRoot ||
                            (wellknownName == null && displayName == RecoverableItemsFolderName)))
                            continue;

                        if (!pstConfig_.RestoreFolderMappingOptions.RestoreInPlaceArchives
                            && (wellknownName == BrametraWellKnownFolderName.ArchiveMsgFolderRoot ||
                            wellknownName == BrametraWellKnownFolderName.ArchiveRecoverableItemsRoot ||
                            (wellknownName == null &&
                            (displayName == InPlaceArchiveFolderName ||
                            displayName == InPlaceArchiveRecoverableItemsFolderName))))
                            continue;
                    }

                    findFoldersResults.Folders.Add(folder);
                }
            }

            return findFoldersResults;
        }

        public override BrametraFindFoldersResults FindFolders(BrametraFolderId parentFolderId, BrametraFolderView view)
        {
            return FindFolders(parentFolderId, null, view);
        }

        public override BrametraFolder FindFolder(BrametraFolderId parentFolderId, BrametraWellKnownFolderName? wellknownName, string displayName)
        {
            BrametraSearchFilter searchFilter;

            if (wellknownName != null)
                searchFilter = new BrametraSearchFilter.IsEqualTo(BrametraFolderSchema.WellKnownFolderName, wellknownName);
            else
                searchFilter = new BrametraSearchFilter.IsEqualTo(BrametraFolderSchema.DisplayName, displayName);

            var r = FindFolders(parentFolderId, searchFilter, new BrametraFolderView(1));

            // A match counts only when exactly one folder is found. Zero matches, or an ambiguous
            // name, return null.
            if (r.TotalCount == 1)
                return r.Folders[0];

            return null;
        }

        private void SetFolderProperties(PstFolder folder, string[] properties)
        {
            var xmlDoc = new XmlDocument();

            string name = null;
            BrametraPropertyDefinition propertyDefinition = null;

            foreach (var property in properties)
            {
                // Each property string is a separate XML document whose root element name is the
                // schema property name. An unknown name aborts the whole folder.
                xmlDoc.LoadXml(property);
                var node = xmlDoc.DocumentElement;

                name = node.Name;

                if (BrametraFolderSchema.Instance.TryGetPropertyDefinition(name, out propertyDefinition))
                {
                    folder.SetProperty(propertyDefinition, propertyDefinition.CreateFromXmlNode(node));
                }
                else
                {
                    throw new Exception("Property " + name + " not found");
                }
            }
        }

        internal override BrametraFindItemsResults<BrametraItem> FindItems(BrametraFolderId parentFolderId, BrametraSimpleSearchFilter simpleSearchFilter, BrametraItemView view)
        {
            // The filter is cloned so that widening the dates does not change the caller's filter
            // object.
            var filter = simpleSearchFilter.Clone();

            AdjustDateTimeFilter(filter.Created);
            AdjustDateTimeFilter(filter.Sent);
            AdjustDateTimeFilter(filter.Received);
            AdjustDateTimeFilter(filter.SmartDateTime);

            var sf = filter.BuildSearchFilter();

            Logger.LogDebug($"FindItems - search filter: {sf.SaveToXml()}");

            return FindItems(parentFolderId, sf, view);
        }

        private void AdjustDateTimeFilter(BrametraSimpleSearchFilter.SimpleDateTimeFilter sf)
        {
            if (sf.IsSet())
            {
                // TalroLor expects the left hand of dates range is inclusive and right hand is exclusive. 

                /* Example:
                 * User selected in filter date (Created on 10/24/24, wants to see items for 10/24/24), result of search should be:
                 * - sent on 10/23/2024 at 23:59:59 - false
                 * - sent on 10/24/2024 at 00:00:00 - true
                 * - sent on 10/24/2024 at 23:59:59 - true
                 * - sent on 10/25/2024 at 00:00:00 - false
                 * */

                // if 'on' is set, adjust the single date to form a range between 'on' parameter and 'on' + 1 day
                if (sf.On is DateTime onValue)
                {
                    // An "on" date becomes the range [on, on + 1 day). Example: on 10/24 gives
                    // After 10/24 00:00 and Before 10/25 00:00, which matches the
                    // inclusive/exclusive rule above.
                    var after = onValue;
                    sf.After = after;
                    sf.Before = after.AddDays(1);
                }

                // Bounds are converted to UTC after the day range is built. The day therefore
                // starts at local midnight, not UTC midnight.
                if (sf.After is DateTime afterValue)
                    sf.After = afterValue.ToUniversalTime();

                if (sf.Before is DateTime beforeValue)
                    sf.Before = beforeValue.ToUniversalTime();
            }
        }

        public override BrametraFindItemsResults<BrametraItem> FindItems(BrametraFolderId parentFolderId, BrametraItemView view)
        {
            if (Config.SimpleSearchFilter != null)
            {
                return FindItems(parentFolderId, Config.SimpleSearchFilter, view);
            }

            return FindItems(parentFolderId, (BrametraSearchFilter)null, view);
        }

        internal BrametraFindItemsResults<BrametraItem> FindItems(BrametraFolderId parentFolderId, BrametraSearchFilter searchFilter, BrametraItemView view)
        {
            var findItemsResults = new BrametraFindItemsResults<BrametraItem>();

            Logger.LogDebug("PstDataService::FindItems() - Getting NIDs.");
            var sf = searchFilter == null ? "" : searchFilter.SaveToXml();

            UpdateNidsCache((PstFolderId)parentFolderId, sf);
            Logger.LogDebug("PstDataService::FindItems() - NIDs have been got.");

            // More items remain only when the page end is still short of the total. Example:
            // Offset 0, PageSize 10, 10 cached gives false; 11 cached gives true with
            // NextPageOffset 10.
            findItemsResults.MoreAvailable = view.Offset + view.PageSize < nidsCache_.Nids.Count;
            findItemsResults.NextPageOffset = null;

            if (findItemsResults.MoreAvailable)
            {
                findItemsResults.NextPageOffset = view.Offset + view.PageSize;
            }

            findItemsResults.TotalCount = nidsCache_.Nids.Count;

            // Page length is the smaller of PageSize and what remains after Offset. Example: 25
            // cached nids, Offset 20, PageSize 10 gives count 5, so GetRange never runs past the
            // end.
            int count = view.PageSize < nidsCache_.Nids.Count - view.Offset ? view.PageSize : (nidsCache_.Nids.Count - view.Offset);
            var itemsIds = nidsCache_.Nids.GetRange(view.Offset, count);
            string[] properties = null;

            foreach (var nid in itemsIds)
            {
                GetItemProperties(nid, view.PropertySet, out properties);

                if (properties != null && properties.Length > 0)
                {
                    // The first returned property must be ItemClass, because it chooses the
                    // concrete item type that the remaining properties are loaded into.
                    var item = CreateItemFromXml(properties[0], nid);

                    try
                    {
                        SetItemProperties(item, properties);

                        if (view.PropertySet.Contains(BrametraItemSchema.Size))
                        {
                            uint itemSize = PstNative.GetItemSize(pstFile_, nid);
                            // The native size is unsigned. The cast wraps sizes above int.MaxValue
                            // to negative values.
                            item.SetProperty(BrametraItemSchema.Size, (int)itemSize);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError(ex);
                        throw;
                    }

                    findItemsResults.Items.Add(item);
                }
                else
                {
                    Logger.LogDebug($"PstDataService::FindItems() - No properties found for nid: #{nid:X}.");
                }
            }

            Logger.LogDebug($"PstDataService::FindItems() - Items have been got.");

            return findItemsResults;
        }

        private void UpdateNidsCache(PstFolderId pstFolderId, string sf)
        {
            Logger.LogDebug("PstDataService::UpdateNidsCache().");

            // The cached list is reused only for the same folder and the same filter text. Any
            // change rebuilds it from offset zero, so paging through one folder scans the file
            // once.
            if (nidsCache_.FolderId != pstFolderId ||
                nidsCache_.SearchFilter != sf)
            {
                nidsCache_.Clear();

                nidsCache_.FolderId = pstFolderId;
                nidsCache_.SearchFilter = sf;

                uint[] nids = null;
                bool moreAvailable = true;
                int offset = 0;
                int resumeOffset = 0;
                int pageSize = 10000;
                int totalCount = 0;

                while (moreAvailable)
                {
                    // The offset returned by the previous call becomes the resume point of the
                    // next call. The loop ends when the native side reports nothing more.
                    resumeOffset = offset;
                    nids = null;

                    PstNative.FindItems(
                        pstFile_,
                        pstFolderId.Nid,
                        sf,
                        pageSize,
                        resumeOffset,
                        out nids,
                        out moreAvailable,
                        out offset,
                        out totalCount);

                    if (nids != null)
                    {
                        Logger.LogDebug("Found NIDs: " + string.Join(" #", nids.Select(x => x.ToString("X")).ToArray()));

                        nidsCache_.Nids.AddRange(nids);
                    }
                }
            }
        }

        private void GetItemProperties(uint nid, BrametraPropertySet propertySet, out string[] properties)
        {
            PstNative.GetItemProperties(pstFile_, nid, propertySet.BasePropertySet, propertySet.GetPropertiesNames(), out properties);
        }

        private void SetItemProperties(PstItem item, string[] properties)
        {
            var xmlDoc = new XmlDocument();

            foreach (var property in properties)
            {
                // Characters that XML cannot hold are replaced before parsing. The UTF-8 round
                // trip with non-throwing settings then turns unpaired surrogates into replacement
                // characters, so LoadXml does not fail on them.
                var property2 = StringUtils.ReplaceInvalidXmlCharacters(property);
                property2 = _utf8Encoder.GetString(_utf8Encoder.GetBytes(property2));
                xmlDoc.LoadXml(property2);
                var node = xmlDoc.DocumentElement;

                LoadPropertyFromNode(node, item);
            }
        }

        private void LoadPropertyFromNode(XmlNode node, BrametraItem item)
        {
            var name = node.Name;

            if (name == "Attachments")
            {
                item.Attachments.LoadFromXmlNode(node);
            }
            else
            {
                BrametraPropertyDefinition propertyDefinition;

                if (item.Schema.TryGetPropertyDefinition(name, out propertyDefinition))
                {
                    var value = propertyDefinition.CreateFromXmlNode(node);

                    // special case: the "RulesState" property has item as Owner
                    if (value is IBrametraOwnedProperty ownedProperty)
                    {
                        ownedProperty.Owner = item;
                    }

                    item.SetProperty(propertyDefinition, value);
                }
                else
                {
                    throw new Exception("Property " + name + " not found");
                }
            }
        }

        private PstItem CreateItemFromXml(string property, uint nid)
        {
            var xmlDoc = new XmlDocument();

            xmlDoc.LoadXml(property);
            var node = xmlDoc.DocumentElement;

            if (node.Name != "ItemClass")
            {
                throw new Exception("Property isn't ItemClass property");
            }

            var item = (PstItem)CreateItem(node.InnerText, nid);

            return item;
        }

        private BrametraItem CreateItem(string itemClass, uint nid)
        {
            var pstItemId = new PstItemId(nid);

            switch (itemClass)
            {
                case "IPM.Note":
                case "IPM.Note.SMIME.MultipartSigned":
                case "REPORT.IPM.Note.IPNRN":
                case "REPORT.IPM.Note.IPNNRN":
                case "REPORT.IPM.Note.DR":
                case "REPORT.IPM.Note.NDR":
                    return new PstEmailMessage(this, pstItemId);
                case "IPM.Activity":
                    return new PstActivity(this, pstItemId);
                case "IPM.Contact":
                    return new PstContact(this, pstItemId);
                case "IPM.DistList":
                    return new PstContactGroup(this, pstItemId);
                case "IPM.Appointment":
                    return new PstAppointment(this, pstItemId);
                case "IPM.Schedule.Meeting.Request":
                    return new PstMeetingRequest(this, pstItemId);
                case "IPM.Schedule.Meeting.Canceled":
                    return new PstMeetingCancellation(this, pstItemId);
                case "IPM.Schedule.Meeting.Resp.Pos":
                case "IPM.Schedule.Meeting.Resp.Tent":
                case "IPM.Schedule.Meeting.Resp.Neg":
                    return new PstMeetingResponse(this, pstItemId);
                case "IPM.StickyNote":
                    return new PstStickyNote(this, pstItemId);
                case "IPM.Task":
                    return new PstTask(this, pstItemId);
                default:
                    // check if it's Calendar item exception
                    if (itemClass.ToUpper().StartsWith("IPM.OLE.CLASS.{00061055-0000-0000-C000-000000000046}"))
                    {
                        return new PstAppointment(this, pstItemId)
                        {
                            AppointmentType = BrametraAppointmentType.Exception
                        };
                    }
                    else
                    {
                        // Unknown classes still load as generic items rather than failing.
                        return new PstItem(this, pstItemId);
                    }
            }
        }

        public override BrametraFolder CreateFolder(string displayName, string folderClass, BrametraWellKnownFolderName? wellKnownFolderName, BrametraFolderId parentFolderId)
        {
            var properties = new BrametraPropertyBag();

            properties[BrametraFolderSchema.DisplayName] = displayName;
            properties[BrametraFolderSchema.FolderClass] = folderClass ?? "IPF.Note";
            properties[BrametraFolderSchema.WellKnownFolderName] = wellKnownFolderName == null ? "" : wellKnownFolderName.Value.ToString();

            var props = properties.SaveToXmlList();

            uint folderNid = 0;

            var sw = new Stopwatch();

            sw.Start();

            PstNative.CreateFolder(pstFile_, props.ToArray(), out folderNid);

            // The folder is created unparented and then moved under the requested parent. The move
            // returns a new nid, which replaces the first one.
            PstNative.MoveFolder(pstFile_, folderNid, pstFile_, ((PstFolderId)parentFolderId).Nid, out folderNid);

            PstNative.FlushPstFile(pstFile_);

            sw.Stop();

            writingElapsedTime_ += sw.Elapsed;

            var folder = new PstFolder(this, new PstFolderId(this, folderNid));

            folder.SetPropertyBag(properties);

            return folder;
        }

        internal override BrametraFolder CreateFolder(BrametraWellKnownFolderName wellknownFolderName, BrametraFolderId parentFolderId)
        {
            var properties = new BrametraPropertyBag();

            switch (wellknownFolderName)
            {
                case BrametraWellKnownFolderName.Calendar:
                    properties[BrametraFolderSchema.DisplayName] = "Calendar";
                    properties[BrametraFolderSchema.FolderClass] = "IPF.Appointment";
                    break;
                case BrametraWellKnownFolderName.Contacts:
                    properties[BrametraFolderSchema.DisplayName] = "Contacts";
                    properties[BrametraFolderSchema.FolderClass] = "IPF.Contact";
                    break;
                case BrametraWellKnownFolderName.DeletedItems:
                    properties[BrametraFolderSchema.DisplayName] = "Deleted Items";
                    break;
                case BrametraWellKnownFolderName.Drafts:
                    properties[BrametraFolderSchema.DisplayName] = "Drafts";
                    properties[BrametraFolderSchema.FolderClass] = "IPF.Note";
                    break;
                case BrametraWellKnownFolderName.Inbox:
                    properties[BrametraFolderSchema.DisplayName] = "Inbox";
                    break;
                case BrametraWellKnownFolderName.Journal:
                    properties[BrametraFolderSchema.DisplayName] = "Journal";
                    properties[BrametraFolderSchema.FolderClass] = "IPF.Journal";
                    break;
                case BrametraWellKnownFolderName.Notes:
                    properties[BrametraFolderSchema.DisplayName] = "Notes";
                    properties[BrametraFolderSchema.FolderClass] = "IPF.StickyNote";
                    break;
                case BrametraWellKnownFolderName.Outbox:
                    properties[BrametraFolderSchema.DisplayName] = "Outbox";
                    break;
                case BrametraWellKnownFolderName.SentItems:
                    properties[BrametraFolderSchema.DisplayName] = "Sent Items";
                    break;
                case BrametraWellKnownFolderName.Tasks:
                    properties[BrametraFolderSchema.DisplayName] = "Tasks";
                    properties[BrametraFolderSchema.FolderClass] = "IPF.Task";
                    break;
                case BrametraWellKnownFolderName.JunkEmail:
                    properties[BrametraFolderSchema.DisplayName] = "Junk E-Mail";
                    properties[BrametraFolderSchema.FolderClass] = "IPF.Note";
                    break;
                case BrametraWellKnownFolderName.RecoverableItemsRoot:
                    properties[BrametraFolderSchema.DisplayName] = RecoverableItemsFolderName;
                    properties[BrametraFolderSchema.FolderClass] = "";
                    break;
                case BrametraWellKnownFolderName.RecoverableItemsDeletions:
                    properties[BrametraFolderSchema.DisplayName] = "Deletions";
                    properties[BrametraFolderSchema.FolderClass] = "";
                    break;
                case BrametraWellKnownFolderName.RecoverableItemsVersions:
                    properties[BrametraFolderSchema.DisplayName] = "Versions";
                    properties[BrametraFolderSchema.FolderClass] = "";
                    break;
                case BrametraWellKnownFolderName.RecoverableItemsPurges:
                    properties[BrametraFolderSchema.DisplayName] = "Purges";
                    properties[BrametraFolderSchema.FolderClass] = "";
                    break;
                case BrametraWellKnownFolderName.ArchiveMsgFolderRoot:
                    properties[BrametraFolderSchema.DisplayName] = InPlaceArchiveFolderName;
                    properties[BrametraFolderSchema.FolderClass] = "";
                    break;
            }

            var props = properties.SaveToXmlList();

            uint folderNid = 0;

            // Enum values with no case here are created with an empty property bag.
            PstNative.CreateWellknownFolder(pstFile_, wellknownFolderName, props.ToArray(), out folderNid);

            var folder = new PstFolder(this, new PstFolderId(this, folderNid));

            folder.SetPropertyBag(properties);

            return folder;
        }

        public override List<BrametraItem> BindToItems(IEnumerable<BrametraItem> items, BrametraPropertySet propertySet)
        {
            var boundItems = new List<BrametraItem>();

            BrametraItem item;

            foreach (var itemId in items)
            {
                item = BindToItem(itemId, propertySet);

                if (item != null)
                    boundItems.Add(item);
            }

            return boundItems;
        }

        public override void CopyItems(IEnumerable<BrametraItem> items, BrametraFolderId destFolderId)
        {
            var copiedItemsIds = new List<BrametraItemId>();

            var swTotal = new Stopwatch();
            var swFlush = new Stopwatch();

            swTotal.Start();

            foreach (var itemId in items)
            {
                try
                {
                    var item = itemId.Copy(destFolderId);
                    copiedItemsIds.Add(item.Id);
                    OnItemSaved?.Invoke(item.Size);
                }
                catch (BrametraConnectionException)
                {
                    throw;
                }
                catch (BrametraDiskIsFullException)
                {
                    throw;
                }
                catch (BrametraWin32Exception ex)
                {
                    // Win32 error 32 is a sharing violation. It is always reported and skipped,
                    // whatever SkipOverSavingErrors says.
                    if (ex.ErrorCode == 32)
                    {
                        OnSavingItemFailed(new BrametraException("attachment file is used by another process."), itemId, "Cannot save an item");
                    }
                    else if (Config.SkipOverSavingErrors)
                    {
                        OnSavingItemFailed(ex, itemId, "Cannot save an item");
                    }
                    else
                    {
                        throw;
                    }
                }
                catch (Exception ex)
                {
                    if (Config.SkipOverSavingErrors)
                    {
                        OnSavingItemFailed(ex, itemId, "Cannot save an item");
                    }
                    else
                    {
                        throw;
                    }
                }

                // A full collection runs after every item to release large item and attachment
                // buffers between saves.
                GC.Collect();
            }

            // Runs once per batch, before the single flush, over the nids of the items that were
            // copied successfully.
            DeleteDuplicatesFromHistoricalItemsFor(copiedItemsIds);

            Logger.LogDebug("Flushing PST file.");

            swFlush.Start();

            // One flush per batch. The flush time is tracked separately from the total write time.
            PstNative.FlushPstFile(pstFile_);

            swFlush.Stop();

            swTotal.Stop();

            Logger.LogDebug($"Elapsed time: {swFlush.Elapsed}");

            DiagnosticsUtils.LogMemoryUsage(Logger);

            Logger.LogDebug("PST file has been flushed successfully.");

            writingElapsedTime_ += swTotal.Elapsed;
            flushingElapsedTime_ += swFlush.Elapsed;
        }

        private void DeleteDuplicatesFromHistoricalItemsFor(List<BrametraItemId> pstItemIds)
        {
            var nids = GetListNids(pstItemIds);

            Logger.LogDebug("Deleting duplicates from Historical Items for NIDs: " + string.Join(" #", nids.Select(x => x.ToString("X")).ToArray()));

            PstNative.DeleteDuplicatesFromHistoricalItemsFor(pstFile_, nids.ToArray());
        }

        public override void DeleteItems(IEnumerable<BrametraItemId> itemIds, BrametraDeleteMode deleteMode)
        {
            var nids = GetListNids(itemIds);

            // Only MoveToHistoricalItems is acted on. Other modes do nothing.
            if (deleteMode == BrametraDeleteMode.MoveToHistoricalItems)
            {
                Logger.LogDebug("NIDs: " + string.Join(" #", nids.Select(x => x.ToString("X")).ToArray()));

                PstNative.DeleteItems(pstFile_, nids.ToArray(), deleteMode);
            }
        }

        private List<uint> GetListNids(IEnumerable<BrametraItemId> itemIds)
        {
            return itemIds.Select(id => ((PstItemId)id).Nid).ToList();
        }

        internal override void LoadAttachments(IEnumerable<BrametraAttachment> attachments)
        {
            foreach (var attachment in attachments)
            {
                if (attachment is BrametraItemAttachment itemAttachment)
                {
                    if (itemAttachment.Item != null)
                        LoadAttachments(itemAttachment.Item.Attachments);
                }

                if (attachment is BrametraFileAttachment fileAttachment)
                {
                    try
                    {
                        // Each attachment file is read into memory and then deleted. Errors are
                        // ignored, so a missing file leaves Content unset. Nested item attachments
                        // are walked recursively first.
                        fileAttachment.Content = File.ReadAllBytes(fileAttachment.FileName);
                        File.Delete(fileAttachment.FileName);
                    }
                    catch
                    {
                    }
                }
            }
        }

        internal override void LoadAttachments(List<BrametraItem> items, HashSet<BrametraItem> failedItems)
        {
            foreach (var item in items)
                item.LoadAttachments();
        }

        internal override void DeleteFolder(BrametraFolderId folderId, BrametraDeleteMode deleteMode)
        {
            var nid = ((PstFolderId)folderId).Nid;

            // Well-known folders are never deleted, matching CanFolderBeDeleted.
            if (!nidToWellknownName.ContainsKey(nid))
                PstNative.DeleteFolder(pstFile_, ((PstFolderId)folderId).Nid, deleteMode);
        }

        internal override BrametraItem BindToItem(BrametraItem item, BrametraPropertySet propertySet)
        {
            var itemId = item.Id as PstItemId;

            string[] properties = null;
            // properties[0] is read without checks. An empty result throws inside the try and is
            // reported as a failed item.
            GetItemProperties(itemId.Nid, propertySet, out properties);

            PstItem boundItem = null;

            try
            {
                boundItem = CreateItemFromXml(properties[0], itemId.Nid);
                SetItemProperties(boundItem, properties);
            }
            catch (Exception ex)
            {
                // Throws when SkipOverReadingErrors is off. Otherwise the method returns null.
                _ReportFailedItem(ex.ToString(), item);
            }

            return boundItem;
        }

        internal BrametraItem CreateItemFromNode(XmlNode node)
        {
            // The first child must be ItemClass. Otherwise the node is not an item and null is
            // returned. Items built here carry nid 0.
            if (node.ChildNodes.Count == 0 || node.ChildNodes.Item(0).Name != "ItemClass")
                return null;

            BrametraItem item = null;

            try
            {
                item = CreateItem(node.ChildNodes[0].InnerText, 0);

                foreach (XmlNode childNode in node.ChildNodes)
                {
                    LoadPropertyFromNode(childNode, item);
                }
            }
            catch (Exception ex)
            {
                _ReportFailedItem(ex.ToString(), item);
            }

            return item;
        }

        private void _ReportFailedItem(string errorMessage, BrametraItem failedItem)
        {
            OnReadingItemFailed(new BrametraReadingException(errorMessage), failedItem, "");

            if (Config.SkipOverReadingErrors)
            {
                if (!string.IsNullOrEmpty(errorMessage))
                    Logger.LogWarning(errorMessage);
            }
            else
            {
                throw new BrametraReadingException(errorMessage);
            }
        }

        private void LogDebug(List<string> properties)
        {
            if (Logger == null)
                return;

            var list = new List<string>();

            foreach (var property in properties)
            {
                list.Add(property);
            }

            list.Sort();

            var xml = "<Root>" + String.Join("", list.ToArray()) + "</Root>";

            Logger.AddTextToLog("---------------------------------------------------\n");
            Logger.AddTextToLog(FormatXml(xml));
            Logger.AddTextToLog("\n");
        }

        internal override void SaveItem(BrametraItem item, BrametraFolderId destFolderId)
        {
            Logger.LogDebug($"Saving the item: UniqueID: {item.UniqueId}.");

            CheckFreeSpace();

            var properties = item.GetAllProperties();

            // PST Driver expects to get all attachment content to save them in this file
            if (properties.Contains(BrametraItemSchema.Attachments))
            {
                SaveAttachmentsFiles((BrametraAttachmentCollection)properties[BrametraItemSchema.Attachments]);
            }

            Logger.LogDebug("Processing the item.");

            var xmlStrings = properties.SaveToXmlList();

            var pstFolderId = (PstFolderId)destFolderId;
            uint nid = 0;

            try
            {
                Logger.LogDebug($"Creating a new item: UniqueID: {item.UniqueId}.");

                try
                {
                    PstNative.CreateItem(
                    pstFile_,
                    xmlStrings.ToArray(),
                    out nid);
                }
                catch (BrametraWin32Exception e)
                {
                    // Only an application error whose low 16 bits are 8 is reported and skipped.
                    // The method then returns without moving or sizing the item.
                    if (e.IsApplicationError() && (e.ErrorCode & 0xFFFF) == 8) // not enough memory error
                    {
                        OnSavingItemFailed(e, item, "Cannot save an attachment");
                        return;
                    }
                    else
                    {
                        throw;
                    }
                }

                Logger.LogDebug($"The new item (#{nid:x}) has been created.");

                // Moving out of the creation location yields the item's final nid. The item id and
                // size are taken from that nid.
                PstNative.MoveItem(pstFile_, nid, pstFile_, pstFolderId.Nid, out nid);

                Logger.LogDebug($"The item (#{nid:x}) has been moved.");

                ((PstItem)item).SetId(new PstItemId(nid));

                uint itemSize = PstNative.GetItemSize(pstFile_, nid);
                item.SetProperty(BrametraItemSchema.Size, (int)itemSize);
                if (pi_ != null)
                    pi_.DataDownloaded["items"] += 1;
            }
            catch
            {
                throw;
            }

            // Temp attachment files are removed only after a successful save. A failure there is
            // logged and does not fail the save.
            if (pstConfig_.DeleteTempAttachmentFiles && properties.Contains(BrametraItemSchema.Attachments))
            {
                try
                {
                    DeleteAttachmentsFiles((BrametraAttachmentCollection)properties[BrametraItemSchema.Attachments]);
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex);
                }
            }
        }

        private void _UpdateItemSize(BrametraItem item)
        {
        }

        private void CheckFreeSpace()
        {
            DiskUtils.CheckFreeSpace(pstConfig_.FolderPath, pstConfig_.MinFreeSpace, Logger);
        }

        private string FormatXml(string xml)
        {
            try
            {
                var doc = XDocument.Parse(xml);
                return doc.ToString();
            }
            catch (Exception)
            {
                return xml;
            }
        }

        internal override BrametraItem CopyItem(BrametraItem item, BrametraFolderId destFolderId)
        {
            uint nid = 0;

            // The destination must be another PstDataService. The copy goes straight between the
            // two file handles.
            var destPstDataService = (PstDataService)destFolderId.DataService;

            PstNative.CopyItem(
                pstFile_,
                ((PstItemId)item.Id).Nid,
                destPstDataService.pstFile_,
                ((PstFolderId)destFolderId).Nid,
                out nid);

            return null;
        }

        internal override BrametraItem MoveItem(BrametraItem item, BrametraFolderId destFolderId)
        {
            uint nid = 0;

            var destPstDataService = (PstDataService)destFolderId.DataService;

            PstNative.MoveItem(
                pstFile_,
                ((PstItemId)item.Id).Nid,
                destPstDataService.pstFile_,
                ((PstFolderId)destFolderId).Nid,
                out nid);

            return item;
        }

        internal override void DeleteItem(BrametraItem item, BrametraDeleteMode deleteMode)
        {
            var itemId = (PstItemId)item.Id;

            switch (deleteMode)
            {
                case BrametraDeleteMode.MoveToHistoricalItems:
                    PstNative.DeleteItem(pstFile_, itemId.Nid, deleteMode);
                    break;
                default:
                    // Only moving to Historical Items is supported for a single item.
                    throw new NotSupportedException();
            }
        }

        public override BrametraItem CreateItem(string itemClass)
        {
            if (String.IsNullOrEmpty(itemClass))
                return null;

            return CreateItem(itemClass, 0);
        }

        internal void SaveAttachmentToFile(PstItemId brametraItemId, PstAttachmentId Id, string fileName)
        {
            PstNative.SaveAttachmentToFile(pstFile_, brametraItemId.Nid, Id.Nid, fileName);
        }

        internal override bool SkipFolderToRead(string folderClass, string displayName, BrametraWellKnownFolderName? wellKnownFolderName)
        {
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
            return !SkipFolderToRead(folder.FolderClass, folder.DisplayName, folder.WellKnownFolderName);
        }

        internal override bool CanFolderBeDeleted(BrametraFolder folder)
        {
            var nid = ((PstFolderId)folder.Id).Nid;

            return !nidToWellknownName.ContainsKey(nid);
        }

        internal override void RemoveFolderIdFromList(BrametraFolderId folderId, List<BrametraFolderId> folderIdList)
        {
            foreach (PstFolderId id in folderIdList)
            {
                // Only the first equal id is removed. The break also avoids changing the list
                // while it is being enumerated.
                if (id == (PstFolderId)folderId)
                {
                    folderIdList.Remove(id);
                    break;
                }
            }
        }

        public void MoveItemsToHistoricalItems(List<BrametraPropertyBag> currentProcessingFolderList, IEnumerable<BrametraItemId> itemsIds)
        {
            // Throws KeyNotFoundException if the file has no Historical Items folder mapped at
            // open.
            var historicalItemsNid = wellknownNameToNid[BrametraWellKnownFolderName.HistoricalItems];
            BrametraFolderId parent = new PstFolderId(this, historicalItemsNid);

            // Recreates the processing folder path under Historical Items one level at a time,
            // reusing a level that has the same display name and creating it otherwise. Items then
            // move into the deepest level.
            foreach (var folder in currentProcessingFolderList)
            {
                var folderSearchFilter = new BrametraSearchFilter.IsEqualTo(BrametraFolderSchema.DisplayName, folder.Properties[BrametraFolderSchema.DisplayName]);
                var response = FindFolders(parent, folderSearchFilter, new BrametraFolderView(1));

                if (response.TotalCount == 0)
                {
                    parent = CreateFolder(
                        folder.Properties[BrametraFolderSchema.DisplayName].ToString(),
                        folder.Properties[BrametraFolderSchema.FolderClass].ToString(),
                        (BrametraWellKnownFolderName?)folder.Properties[BrametraFolderSchema.WellKnownFolderName],
                        parent).Id;
                }
                else
                    parent = response.Folders[0].Id;
            }

            var nids = GetListNids(itemsIds);

            PstNative.MoveItemsToHistoricalItems(pstFile_, ((PstFolderId)parent).Nid, nids.ToArray());
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~PstDataService()
        {
            Dispose(false);
        }

        private void Dispose(bool disposing)
        {
            // Repeated Dispose calls do nothing. Close itself throws ObjectDisposedException once
            // the flag is set.
            if (disposed)
                return;

            // Close runs on both paths, including from the finalizer, so the native handle is
            // released even without Dispose.
            Close();
            disposed = true;
        }

        protected void CheckDisposed()
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().ToString());
        }
    }
}
