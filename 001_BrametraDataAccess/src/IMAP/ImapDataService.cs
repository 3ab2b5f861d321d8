using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Brametra.DataAccess.Common;
using Brametra.BusinessLogic;
using System.Threading;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace Brametra.DataAccess.IMAP
{
    internal class ImapDataService : BrametraDataService
    {
        private ImapClient imapClient_;

        private List<KeyValuePair<ImapFetchingThread, Thread>> fetchingThreads_ = new List<KeyValuePair<ImapFetchingThread, Thread>>();
        private object fetchingThreadsLock_ = new object();

        private SynchronizedQueue<ImapFetchingRequest> itemsToFetchQueue_;
        private SynchronizedQueue<ImapFetchingResponse> itemsFetchedQueue_;
        private SynchronizedQueue<string> threadStateQueue_;

        private Dictionary<string, BrametraWellKnownFolderName> fullNameToWellknownName = new Dictionary<string, BrametraWellKnownFolderName>();
        private Dictionary<BrametraWellKnownFolderName, string> wellknownNameToFullName = new Dictionary<BrametraWellKnownFolderName, string>();

        private CachedMessageSet cachedMessageSet_ = new CachedMessageSet();
        private Dictionary<BrametraFolderId, ImapFolder> cachedFolders_ = new Dictionary<BrametraFolderId, ImapFolder>();
        private Dictionary<int, ImapItem> cachedItems_ = new Dictionary<int, ImapItem>();

        private ImapConfig imapConfig_;
        private CopyingProgressInformation pi_;

        private object totalBytesReceivedLock_ = new object();
        private long totalBytesReceived_ = 0;
        string oAuth2BearerToken_ = null;
        string oAuth2RefreshToken_ = null;
        private const string uniqueIdHeaderField = "scramuniqueid";

        bool stop_;

        /// <summary>
        /// The reported total is this service's own counter plus the main client's traffic.
        /// </summary>
        public override Int64 TotalBytesReceived
        {
            get
            {
                Int64 totalBytesReceived = 0;
                lock (totalBytesReceivedLock_)
                {
                    totalBytesReceived = totalBytesReceived_ + imapClient_.TotalBytesReceived;
                }
                return totalBytesReceived;
            }
            protected set
            {
                lock (totalBytesReceivedLock_)
                {
                    totalBytesReceived_ = value;
                }
            }
        }

        internal ImapDataService(ImapConfig config, CopyingProgressInformation pi = null)
            : base(config)
        {
            imapConfig_ = config;
            imapClient_ = new ImapClient("main");
            imapClient_.SessionLogPath = config.SessionLogPath;

            itemsToFetchQueue_ = new SynchronizedQueue<ImapFetchingRequest>();
            itemsFetchedQueue_ = new SynchronizedQueue<ImapFetchingResponse>();
            threadStateQueue_ = new SynchronizedQueue<string>();
            pi_ = pi;
        }

        internal override BrametraFolderId NewBrametraFolderId(BrametraWellKnownFolderName folderName)
        {
            return new ImapFolderId(this, folderName);
        }

        public override bool IsCloudEndpoint
        {
            get { return true; }
        }

        /// <summary>
        /// With OAuth2 a new bearer token is obtained before each login attempt, while still logged
        /// out.
        /// </summary>
        public override bool Connect()
        {
            if (!imapClient_.IsLoggedIn && UseOAuth2Authentication())
            {
                ObtainBearerToken();
            }

            if (!imapClient_.IsConnected)
            {
                imapClient_.Connect(imapConfig_.Url, imapConfig_.Port, imapConfig_.Security, imapConfig_.Timeout);
            }
            if (!imapClient_.IsLoggedIn)
            {
                if (UseOAuth2Authentication())
                {
                    imapClient_.LoginUsingOAuth2(oAuth2BearerToken_);
                }
                else
                {
                    try
                    {
                        // An empty username skips login and still reports success, leaving the
                        // connection logged out.
                        if (string.IsNullOrEmpty(imapConfig_.Username)) return true;
                        imapClient_.LoginUsingNormalPassword(imapConfig_.Username, imapConfig_.Password);
                    }
                    catch (BrametraAuthenticationException)
                    {
                        if (imapConfig_.Url == "imap-mail.outlook.com")
                        {
                            throw new BrametraHotmailInsecureLoginException("Invalid username or password. Please check your login/password.\n" +
                                "This error could also occur if 'Two-step verification' is on. " +
                                "Please 'Turn off two-step verification' at https://account.live.com/proofs/Manage " +
                                "or log in via Hotmail source.");
                        }

                        if (imapConfig_.Url == "imap.mail.yahoo.com")
                        {
                            throw new BrametraYahooInsecureLoginException("Invalid username or password. Please check your login/password.\n" +
                                "This error could also occur if 'Two-step verification' is on and 'Allow apps that use less secure sign in' is off.\n" +
                                "To connect to this account you should:" +
                                "Disable 'Two-step verification' and enable 'Allow apps that use less secure sign in' at https://login.yahoo.com/account/security\n" +
                                "OR\n" +
                                "Generate app password at https://login.yahoo.com/account/security/app-passwords/list and use it instead your real password.");
                        }

                        throw;
                    }
                }
            }

            return true;
        }

        private bool UseOAuth2Authentication()
        {
            return !string.IsNullOrEmpty(imapConfig_.Authentication) && imapConfig_.Authentication.ToUpper() == "OAUTH2";
        }

        private void ObtainBearerToken()
        {
            try
            {
                IOAuthX ntlm = OAuth2Factory.CreateOAuth2(imapConfig_, Logger);
                // The stored refresh token is used when present; otherwise a new authorisation is
                // requested.
                oAuth2BearerToken_ = ntlm.ObtainBearerToken(imapConfig_.OAuth2RefreshToken, !string.IsNullOrEmpty(imapConfig_.OAuth2RefreshToken));
                imapConfig_.OAuth2BearerToken = oAuth2BearerToken_;
                // An empty token means access was not granted, and is reported as an error rather
                // than attempting login with it.
                if (string.IsNullOrEmpty(oAuth2BearerToken_))
                {
                    throw new BrametraException(string.Format("{0} has not got an access to IMAP account.", WhiteLabelledBuild.CustomValues.ApplicationName));
                }

                oAuth2RefreshToken_ = ntlm.GetRefreshToken();
                imapConfig_.OAuth2RefreshToken = ntlm.GetRefreshToken();
            }
            catch (Exception e)
            {
                ThrowBrametraException(e);
            }
        }

        /// <summary>
        /// Brametra exceptions pass through unchanged; a web or socket error anywhere in the inner
        /// chain becomes a connection exception so callers can tell network failures from others.
        /// </summary>
        internal void ThrowBrametraException(Exception ex)
        {
            if (ex is BrametraException)
            {
                throw ex;
            }

            for (Exception e = ex; e != null; e = e.InnerException)
            {
                if (e is System.Net.WebException || e is System.Net.Sockets.SocketException)
                {
                    throw new BrametraConnectionException("", ex);
                }
            }

            throw new BrametraException("", ex);
        }

        public override bool Open()
        {
            cachedFolders_.Clear();
            Connect();
            return true;
        }

        /// <summary>
        /// Each worker gets its own index as name and the current refresh token; background threads
        /// do not keep the process alive.
        /// </summary>
        private void RunFetchingThreads()
        {
            for (int i = 0; i < imapConfig_.WorkerThreadNumber; ++i)
            {
                var fetchingThread = new ImapFetchingThread(this, Logger, imapConfig_, itemsToFetchQueue_, itemsFetchedQueue_, oAuth2RefreshToken_, threadStateQueue_, i.ToString());
                var thread = new Thread(fetchingThread.Run);
                thread.Name = string.Format("Worker thread #{0}", i);
                thread.IsBackground = true;
                thread.Start();
                lock (fetchingThreadsLock_)
                {
                    fetchingThreads_.Add(new KeyValuePair<ImapFetchingThread, Thread>(fetchingThread, thread));
                }
            }
        }

        private void FindWellknownFolders()
        {
            FindWellknownFolders(new ImapFolderId(this, BrametraWellKnownFolderName.MsgFolderRoot));
        }

        /// <summary>
        /// Folders are walked depth-first in pages of 300; names are taken from server flags, else
        /// from the display name. Subfolders of the trash are not searched.
        /// </summary>
        private void FindWellknownFolders(ImapFolderId folderId)
        {
            int offset = 0;
            var folderView = new BrametraFolderView(300, offset, BrametraOffsetBasePoint.Beginning);
            folderView.PropertySet = new BrametraPropertySet(BrametraBasePropertySet.IdOnly);
            folderView.PropertySet.Add(BrametraFolderSchema.DisplayName);
            BrametraFindFoldersResults findFoldersResults;
            do
            {
                findFoldersResults = FindFolders(folderId, folderView);
                foreach (BrametraFolder folder in findFoldersResults.Folders)
                {
                    var wellknownName = folder.WellKnownFolderName ?? DetermineWellknownNameByName(folder.DisplayName);
                    this.SaveWellknownFolder(wellknownName, ((ImapFolderId)folder.Id).FullName);
                    if (wellknownName == BrametraWellKnownFolderName.DeletedItems)
                        continue;
                    FindWellknownFolders((ImapFolderId)folder.Id);
                }
                folderView.Offset += 300;
            }
            while (findFoldersResults.MoreAvailable);
        }

        private BrametraWellKnownFolderName? DetermineWellknownNameByName(string name)
        {
            // Display names are matched case-insensitively; a null name throws here.
            switch (name.ToLower())
            {
                case "trash":
                    return BrametraWellKnownFolderName.DeletedItems;
                case "drafts":
                case "draft":
                    return BrametraWellKnownFolderName.Drafts;
                case "sent mail":
                case "sent":
                    return BrametraWellKnownFolderName.SentItems;
                case "spam":
                case "junk":
                case "bulk mail":
                    return BrametraWellKnownFolderName.JunkEmail;
                case "contacts":
                    return BrametraWellKnownFolderName.Contacts;
                case "calendar":
                    return BrametraWellKnownFolderName.Calendar;
            }
            return null;
        }

        private void SaveWellknownFolder(BrametraWellKnownFolderName? name, string fullName)
        {
            if (name == null)
                return;

            // Both maps are overwritten, so a later folder with the same well-known name replaces
            // the earlier one.
            this.wellknownNameToFullName[name.Value] = fullName;
            this.fullNameToWellknownName[fullName] = name.Value;
        }

        internal BrametraWellKnownFolderName? GetWellknownNameForFullName(string fullName)
        {
            BrametraWellKnownFolderName wellknownName;
            if (this.fullNameToWellknownName.TryGetValue(fullName, out wellknownName))
                return wellknownName;
            return null;
        }

        internal string GetFullNameForWellknownName(BrametraWellKnownFolderName wellknownName)
        {
            string fullName;
            if (this.wellknownNameToFullName.TryGetValue(wellknownName, out fullName))
                return fullName;
            return null;
        }

        internal override bool IsOpen()
        {
            return imapClient_.IsConnected && imapClient_.IsLoggedIn;
        }

        public override void Close()
        {
            imapClient_.Close();
            lock (fetchingThreadsLock_)
            {
                foreach (var thread in fetchingThreads_)
                {
                    thread.Key.Stop();
                }
                fetchingThreads_.Clear();
            }
        }

        public override void Stop()
        {
            stop_ = true;
        }

        /// <summary>
        /// Both caches are cleared because UIDs from another mailbox would map to wrong items.
        /// </summary>
        internal override void SelectMailbox(BrametraMailbox mailbox)
        {
            cachedItems_.Clear();
            cachedMessageSet_.Clear();
            var imapMailbox = (ImapMailbox)mailbox;
            imapConfig_.Username = imapMailbox.SmtpAddress;
            imapConfig_.Password = imapMailbox.Password;
        }

        public override BrametraMailbox OpenMailbox()
        {
            return this.FindMailboxes().Mailboxes[0];
        }

        public override BrametraFindMailboxesResults FindMailboxes(IEnumerable<Common.UserMailbox> mailboxes = null)
        {
            var results = new BrametraFindMailboxesResults();
            if (mailboxes != null)
            {
                foreach (var mailbox in mailboxes)
                {
                    results.Mailboxes.Add(new ImapMailbox(this, mailbox.Name, mailbox.SmtpAddress, mailbox.Password));
                }
            }
            else
            {
                results.TotalCount = 1;
                results.Mailboxes.Add(new ImapMailbox(this, imapConfig_.Username, imapConfig_.Username, imapConfig_.Password));
            }
            return results;
        }

        public override BrametraFindFoldersResults FindFolders(BrametraFolderId parentFolderId, BrametraSearchFilter searchFilter, BrametraFolderView view)
        {
            var results = new BrametraFindFoldersResults();

            // A well-known name lookup uses only the recorded name map and ignores the parent
            // folder; when nothing is recorded, an empty result is returned.
            var cond = searchFilter as BrametraSearchFilter.IsEqualTo;
            if (cond != null && cond.PropertyDefinition == BrametraFolderSchema.WellKnownFolderName)
            {
                var folderFullName = this.GetFullNameForWellknownName((BrametraWellKnownFolderName)cond.Value);
                if (folderFullName != null)
                {
                    var folderId = new ImapFolderId(this, folderFullName);
                    var folder = new ImapFolder(this, folderId, "");
                    folder.SetProperty(BrametraFolderSchema.FolderClass, "IPF.Note");
                    folder.SetProperty(BrametraFolderSchema.DisplayName, ExtractFolderDisplayName(folderId.FullName));
                    results.Folders.Add(folder);

                    results.TotalCount = results.Folders.Count;
                    return results;
                }
            }
            else
            {
                foreach (var folder in this.FindFolders(parentFolderId, view))
                {
                    if (this.IsFilterPassed(searchFilter, (ImapFolder)folder))
                    {
                        results.Folders.Add(folder);
                    }
                }
            }
            results.TotalCount = results.Folders.Count;
            return results;
        }

        public override BrametraFolder FindFolder(BrametraFolderId parentFolderId, BrametraWellKnownFolderName? wellknownName, string displayName)
        {
            if (wellknownName != null)
            {
                var folder = this._FindFolder(parentFolderId, wellknownName, "");
                if (folder != null)
                {
                    return folder;
                }
            }

            return this._FindFolder(parentFolderId, null, displayName);
        }

        public BrametraFolder _FindFolder(BrametraFolderId parentFolderId, BrametraWellKnownFolderName? wellknownName, string displayName)
        {
            BrametraSearchFilter searchFilter;
            if (wellknownName != null)
            {
                searchFilter = new BrametraSearchFilter.IsEqualTo(BrametraFolderSchema.WellKnownFolderName, wellknownName);
            }
            else
            {
                searchFilter = new BrametraSearchFilter.IsEqualTo(BrametraFolderSchema.DisplayName, displayName);
            }

            // Exactly one match is required; no match or several matches return null.
            var results = this.FindFolders(parentFolderId, searchFilter, new BrametraFolderView(1));
            if (results.TotalCount == 1)
            {
                return results.Folders[0];
            }
            return null;
        }

        /// <summary>
        /// Only equality on DisplayName, compared case-insensitively, is supported; any other
        /// filter throws.
        /// </summary>
        private bool IsFilterPassed(BrametraSearchFilter searchFilter, ImapFolder folder)
        {
            var cond = searchFilter as BrametraSearchFilter.IsEqualTo;
            if (cond != null)
            {
                if (cond.PropertyDefinition == BrametraFolderSchema.DisplayName)
                {
                    return folder.DisplayName.ToUpper() == ((string)cond.Value).ToUpper();
                }
            }

            throw new NotImplementedException("ImapDataService::IsFilterPassed");
        }

        public override BrametraFindFoldersResults FindFolders(BrametraFolderId parentFolderId, BrametraFolderView view)
        {
            var results = new BrametraFindFoldersResults();
            results.MoreAvailable = false;
            results.NextPageOffset = null;
            results.TotalCount = 0;

            // A folder already known to have no subfolders is not listed again.
            if (cachedFolders_.ContainsKey(parentFolderId) && !cachedFolders_[parentFolderId].HasSubfolders)
            {
                return results;
            }

            string parentFolderFullName = ((ImapFolderId)parentFolderId).FullName;

            // Children are listed with the parent name plus the server separator as reference; an
            // empty parent lists top-level folders.
            var mailboxes = imapClient_.ListMailboxes(string.IsNullOrEmpty(parentFolderFullName) ? "" : parentFolderFullName + imapClient_.SeparatorChar, "");
            results.TotalCount = mailboxes.Count;
            for (int i = 0; i < mailboxes.Count; ++i)
            {
                var fullName = mailboxes.GetName(i);
                var flags = mailboxes.GetFlags(i);
                // An INBOX flagged \Noinferiors is left out of the results although TotalCount
                // still counts it; logging failures there are ignored.
                if (fullName.ToLower() == "inbox" && flags.ToLower().Contains("noinferiors"))
                {
                    try
                    {
                        this.Logger.LogDebug(string.Format("Fullname: {0}; flags: {1}, parent fullname: {2}", fullName, flags, parentFolderFullName));
                        this.Logger.LogDebug(string.Format("Separator: {0}", this.imapClient_.SeparatorChar));
                    }
                    catch
                    {
                    }
                    continue;
                }
                var folderId = new ImapFolderId(this, fullName);
                var folder = new ImapFolder(this, folderId, flags);
                this.SetPropertiesFor(folder, view);
                results.Folders.Add(folder);
                if (view.PropertySet != null && view.PropertySet.Contains(BrametraFolderSchema.HasSubfolders)) cachedFolders_[folderId] = folder;
            }

            return results;
        }

        private void SetPropertiesFor(ImapFolder folder, BrametraFolderView view)
        {
            var folderFullName = ((ImapFolderId)folder.Id).FullName;
            folder.SetProperty(BrametraFolderSchema.FolderClass, "IPF.Note");
            folder.SetProperty(BrametraFolderSchema.DisplayName, this.ExtractFolderDisplayName(folderFullName));
            if (view.PropertySet != null)
            {
                // Selecting each folder to count messages costs a round trip, so it is done only
                // when counts or subfolder info were asked for.
                if (view.PropertySet.Contains(BrametraFolderSchema.TotalCount) || view.PropertySet.Contains(BrametraFolderSchema.HasSubfolders))
                {
                    folder.SetProperty(BrametraFolderSchema.TotalCount, 0);
                    // Without the CHILDREN capability every folder is assumed to have subfolders,
                    // so listing recurses into all of them.
                    if (imapClient_.HasCapability("CHILDREN"))
                    {
                        folder.SetProperty(BrametraFolderSchema.HasSubfolders, folder.HasFlag("\\HasChildren"));
                    }
                    else
                    {
                        folder.SetProperty(BrametraFolderSchema.HasSubfolders, true);
                    }

                    if (view.PropertySet.Contains(BrametraFolderSchema.UnreadCount))
                    {
                        folder.SetProperty(BrametraFolderSchema.UnreadCount, 0);
                    }

                    // A folder that cannot be selected keeps TotalCount 0 instead of failing the
                    // listing.
                    try
                    {
                        this.SelectImapMailbox(folder.Id);
                    }
                    catch
                    {
                        return;
                    }
                    folder.SetProperty(BrametraFolderSchema.TotalCount, imapClient_.NumMessages);

                    if (view.PropertySet.Contains(BrametraFolderSchema.UnreadCount))
                    {
                        var unreadMessageSet = imapClient_.Search("UNSEEN", true);
                        folder.SetProperty(BrametraFolderSchema.UnreadCount, unreadMessageSet.Count);
                    }
                }
            }
        }

        private string ExtractFolderDisplayName(string fullName)
        {
            // The display name is the part after the last separator, e.g. "INBOX/Work/2020" with
            // '/' gives "2020".
            int slashIndex = fullName.LastIndexOf(imapClient_.SeparatorChar);
            if (slashIndex == -1) return fullName;
            return fullName.Substring(slashIndex + 1, fullName.Length - slashIndex - 1);
        }

        private void SelectImapMailbox(BrametraFolderId folderId)
        {
            string fullName = ((ImapFolderId)folderId).FullName;

            if (fullName == null)
            {
                throw new NotImplementedException("TODO: SelectMailbox: fullName == null");
            }

            // SELECT is skipped when the folder is already selected on this connection.
            if (fullName != imapClient_.SelectedMailbox)
            {
                Logger.LogDebug($"Select mailbox {fullName}");
                imapClient_.SelectMailbox(fullName);
                Logger.LogDebug($"Mailbox {fullName} has been selected successfully.");
            }
        }

        private Chilkat.MessageSet Search(string searchCriteria)
        {
            return imapClient_.Search(searchCriteria, true);
        }

        internal override BrametraFindFoldersResults FindFolders(BrametraWellKnownFolderName parentFolderName, BrametraFolderView view)
        {
            throw new NotImplementedException();
        }

        internal override BrametraFindItemsResults<BrametraItem> FindItems(BrametraFolderId parentFolderId, BrametraSimpleSearchFilter simpleSearchFilter, BrametraItemView view)
        {
            var builder = new ImapSearchStringBuilder();
            var searchCriteria = builder.Build(simpleSearchFilter);
            return FindItems(parentFolderId, view, searchCriteria);
        }

        public override BrametraFindItemsResults<BrametraItem> FindItems(BrametraFolderId parentFolderId, BrametraItemView view)
        {
            if (Config.SimpleSearchFilter != null)
            {
                return FindItems(parentFolderId, Config.SimpleSearchFilter, view);
            }

            return FindItems(parentFolderId, view, "ALL");
        }

        private BrametraFindItemsResults<BrametraItem> FindItems(BrametraFolderId parentFolderId, BrametraItemView view, string searchCriteria)
        {
            string mailboxName = ((ImapFolderId)parentFolderId).FullName;
            Logger.LogDebug($"ImapDataService.FindItems(): mailboxName={mailboxName}; view: offset={view.Offset}. pageSize={view.PageSize}; searchCriteria={searchCriteria}");

            // InternetMessageId is always added so AppendItemToResults can build a unique id; this
            // changes the caller's view object.
            view.PropertySet.Add(BrametraEmailMessageSchema.InternetMessageId);
            var results = new BrametraFindItemsResults<BrametraItem>();
            if (mailboxName == "") return results;

            Chilkat.MessageSet allMessageSet = null;
            
            try
            {
                Logger.LogDebug($"ImapDataService.FindItems(): message set cache: mailboxName={(cachedMessageSet_.MailboxName == null ? "null" : cachedMessageSet_.MailboxName)}, searchCriteria={(cachedMessageSet_.SearchCriteria == null ? "null" : cachedMessageSet_.SearchCriteria)}, count={(cachedMessageSet_.MessageSet == null ? 0 : cachedMessageSet_.MessageSet.Count)}");
                // The search result is cached per mailbox and criteria, so paging through one
                // folder runs the IMAP SEARCH once; changing either clears the item cache as well,
                // since cached UIDs belong to the old folder.
                if (cachedMessageSet_.MailboxName != mailboxName || cachedMessageSet_.SearchCriteria != searchCriteria)
                {
                    Logger.LogDebug($"ImapDataService.FindItems(): resetting message set cache.");
                    cachedItems_.Clear();
                    cachedMessageSet_.Clear();

                    this.SelectImapMailbox(parentFolderId);
                    allMessageSet = this.Search(searchCriteria);
                    cachedMessageSet_.MailboxName = mailboxName;
                    cachedMessageSet_.SearchCriteria = searchCriteria;
                    cachedMessageSet_.MessageSet = allMessageSet;
                }
                else
                {
                    Logger.LogDebug($"ImapDataService.FindItems(): using message set cache.");
                    allMessageSet = cachedMessageSet_.MessageSet;
                }
            }
            catch (Exception e)
            {
                Logger.LogDebug($"ImapDataService.FindItems(): an exception occured.");
                Logger.LogError(e);

                if (e is BrametraConnectionException)
                {
                    throw;
                }

                return results;
            }

            var messageSet = new Chilkat.MessageSet();
            // The page is cut from the cached set by position, e.g. offset 100 and page size 50
            // over 120 ids take positions 100 to 119.
            for (int i = view.Offset; i < view.Offset + view.PageSize; ++i)
            {
                if (i >= allMessageSet.Count) break;
                messageSet.InsertId(allMessageSet.GetId(i));
            }

            if (view.PropertySet.BasePropertySet == BrametraBasePropertySet.FirstClassProperties || view.PropertySet.BasePropertySet == BrametraBasePropertySet.IdOnly)
            {
                // Already fetched headers come from the cache; only the rest are fetched, so items
                // in a page are ordered cached first, then fetched.
                if (view.PropertySet.Count > 0)
                {
                    var notUsedMessageSet = new Chilkat.MessageSet();
                    notUsedMessageSet.HasUids = true;
                    int uid = 0;

                    string used = "";
                    string notUsed = "";
                    for (int i = 0; i < messageSet.Count; ++i)
                    {
                        uid = messageSet.GetId(i);
                        if (this.cachedItems_.ContainsKey(uid))
                        {
                            used += uid.ToString() + " ";
                            results.Items.Add(this.cachedItems_[uid]);
                        }
                        else
                        {
                            notUsed += uid.ToString() + " ";
                            notUsedMessageSet.InsertId(uid);
                        }
                    }
                    Logger.LogDebug("ImapDataService.FindItems(): items in cache: " + used);
                    Logger.LogDebug("ImapDataService.FindItems(): items to fetch: " + notUsed);

                    if (notUsedMessageSet.Count > 0)
                    {
                        // The mailbox is selected again because a cache hit above skips the select
                        // made together with the search.
                        this.SelectImapMailbox(parentFolderId);
                        var headerResults = this.FetchHeaderFields(notUsedMessageSet, view.PropertySet);
                        foreach (ImapItem item in headerResults.Items)
                        {
                            item.ParentFolderId = (ImapFolderId)parentFolderId;
                            // Items outside the date filter are neither returned nor cached, so a
                            // page may hold fewer items than PageSize while MoreAvailable still
                            // follows the full set.
                            if (IsFilterPassed(item))
                            {
                                results.Items.Add(item);
                                this.cachedItems_[((ImapItemId)item.Id).Uid] = item;
                            }
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < messageSet.Count; ++i)
                    {
                        var item = new ImapItem(this, new ImapItemId(imapClient_.UidValidity, messageSet.GetId(i)));
                        item.ParentFolderId = (ImapFolderId)parentFolderId;
                        results.Items.Add(item);
                    }
                }

                // MoreAvailable and TotalCount use the whole search result, not the filtered
                // count.
                results.MoreAvailable = (view.Offset + view.PageSize) < allMessageSet.Count;
                results.NextPageOffset = null;
                if (results.MoreAvailable) results.NextPageOffset = view.Offset + view.PageSize;
                results.TotalCount = allMessageSet.Count;
                return results;
            }

            throw new NotImplementedException();
        }

        private BrametraFindItemsResults<BrametraItem> FetchHeaderFields(Chilkat.MessageSet messageSet, BrametraPropertySet brametraPropertySet)
        {
            string fields = this.DetermineHeaderFieldsFor(brametraPropertySet);
            string request = BuildRequest(messageSet, fields);
            string rawResponse = imapClient_.SendRawCommand(request);

            return ParseRawResponse(rawResponse);
        }

        private string BuildRequest(Chilkat.MessageSet messageSet, string fields)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("UID FETCH ");
            sb.Append(messageSet.ToCompactString());
            // BODY.PEEK reads the headers without setting the \Seen flag on the source messages,
            // and UID, RFC822.SIZE and INTERNALDATE are always requested so ParseRawResponse can
            // build ids, sizes and fallback dates.
            sb.Append(" (UID RFC822.SIZE INTERNALDATE BODY.PEEK[HEADER.FIELDS (");
            sb.Append(fields);
            sb.Append(")])");

            return sb.ToString();
        }

        /// <summary>
        /// Only Subject, InternetMessageId and LastModifiedTime map to header fields; other
        /// properties add nothing, and an empty list gives an empty "HEADER.FIELDS ()" request.
        /// </summary>
        private string DetermineHeaderFieldsFor(BrametraPropertySet brametraPropertySet)
        {
            var chilkatFields = new List<string>();
            foreach (BrametraPropertyDefinition brametraProperty in brametraPropertySet)
            {
                switch (brametraProperty.Name)
                {
                    case "Subject":
                        chilkatFields.Add("subject");
                        break;
                    case "InternetMessageId":
                        chilkatFields.Add("message-id");
                        break;
                    case "LastModifiedTime":
                        chilkatFields.Add("date");
                        break;
                    case "ItemClass":
                        break;
                    case "Size":
                        break;
                    case "UniqueId":
                        break;
                    default:
                        break;
                }
            }

            return string.Join(" ", chilkatFields);
        }

        private BrametraFindItemsResults<BrametraItem> ParseRawResponse(string rawResponse)
        {
            var results = new BrametraFindItemsResults<BrametraItem>();

            // Header values continued on a following line start with a tab or space, so folding
            // them back in first keeps each field on one line before the split on CRLF.
            rawResponse = rawResponse.Replace("\r\n\t", " ").Replace("\r\n ", " ");
            var arrayOfStrings = rawResponse.Split(new[] { "\r\n" }, StringSplitOptions.None);

            // Only the last line is checked, since the tagged completion line follows all untagged
            // FETCH lines; any reply without " OK" there yields an empty result rather than
            // partial items.
            if (!IsOkResponse(arrayOfStrings))
            {
                return results;
            }

            int uid = 0;
            ImapEmailMessage item = null;
            DateTime? dtInternalDate = null;
            int? size = null;

            foreach (var str in arrayOfStrings)
            {
                if (str.Length == 0) continue;

                // A line starting with '*' opens the next message, so the previous message is
                // completed (dates, size, append) before its fields are overwritten; the first '*'
                // line finds item still null and appends nothing.
                if (str[0] == '*')
                {
                    SetDateTimeProperties(item, dtInternalDate);
                    SetSizeProperty(item, size);
                    AppendItemToResults(results, item);

                    uid = FindUid(str);
                    this.FindInternalDate(str, out dtInternalDate);
                    this.FindRfc822Size(str, out size);

                    item = new ImapEmailMessage(this, new ImapItemId(imapClient_.UidValidity, uid));
                }
                else if (char.IsLetter(str[0]))
                {
                    ParseHeaderField(str, item);
                }
            }

            // The final message has no following '*' line, so it is completed here; its size is
            // not set at this point, unlike messages closed inside the loop.
            SetDateTimeProperties(item, dtInternalDate);

            AppendItemToResults(results, item);

            return results;
        }

        private static void SetDateTimeProperties(ImapEmailMessage item, DateTime? dtInternalDate)
        {
            if (item != null)
            {
                // INTERNALDATE is only a fallback: a Date header parsed earlier already set
                // DateTimeCreated and is kept.
                if (item.DateTimeCreated == null && dtInternalDate != null)
                {
                    item.SetProperty(BrametraItemSchema.LastModifiedTime, dtInternalDate);
                    item.SetProperty(BrametraItemSchema.DateTimeCreated, dtInternalDate);
                }
            }
        }

        private static void SetSizeProperty(ImapEmailMessage item, int? size)
        {
            if (item != null && size != null)
            {
                item.SetProperty(BrametraItemSchema.Size, size.Value);
            }
        }

        bool FindInternalDate(string str, out DateTime? dateTime)
        {
            dateTime = null;
            if (string.IsNullOrEmpty(str)) return false;

            var regex = new Regex("(.*INTERNALDATE\\s\"(?'date_time'.*)\".*)");
            var match = regex.Match(str);
            if (!match.Success) return false;

            return InternetMessageDateTime.ParseInternalDate(match.Groups["date_time"].Value, out dateTime);
        }

        bool FindRfc822Size(string str, out int? size)
        {
            size = null;
            if (string.IsNullOrEmpty(str)) return false;

            // The size must be followed by whitespace to match; a size at the end of the line is
            // not found and the item keeps no Size.
            var regex = new Regex(@"(.*RFC822.SIZE\s(?'size'\d*)\s.*)");
            var match = regex.Match(str);
            if (!match.Success) return false;
            str = match.Groups["size"].Value;

            int tmp = 0;
            if (int.TryParse(str, out tmp))
            {
                size = tmp;
            }

            return size != null;
        }

        /// <summary>
        /// A message with no creation date is dropped entirely, whether it came from the Date
        /// header or INTERNALDATE, so date filtering never sees undated items.
        /// </summary>
        void AppendItemToResults(BrametraFindItemsResults<BrametraItem> results, ImapEmailMessage item)
        {
            if (item == null || item.DateTimeCreated == null)
                return;

            // The unique id is built from Message-ID plus the sortable "s" timestamp, e.g. "<a@b>"
            // and 2020-01-02 03:04:05 give "<a@b>2020-01-02T03:04:05"; an id already set from the
            // scramuniqueid header is replaced when both parts exist.
            if (item.InternetMessageId != null)
            {
                if (item.LastModifiedTime != null)
                {
                    item.SetProperty(BrametraItemSchema.UniqueId, new BrametraUniqueId(item.InternetMessageId + item.LastModifiedTime.Value.ToString("s")));
                }
            }

            results.Items.Add(item);
        }

        private void ParseHeaderField(string str, ImapItem item)
        {
            int colon = str.IndexOf(':');
            if (colon == -1) return;
            string name = str.Substring(0, colon).ToLower();
            string value = str.Substring(colon + 1);
            value = value.Trim();

            switch (name)
            {
                case uniqueIdHeaderField:
                    item.SetProperty(BrametraItemSchema.UniqueId, new BrametraUniqueId(value.Trim()));
                    break;
                case "date":
                    DateTime? dt;
                    // The first parseable Date header wins; later ones for the same message are
                    // ignored.
                    if (item.DateTimeCreated == null)
                        if (InternetMessageDateTime.ParseDateHeader(value, out dt))
                            if (dt != null)
                            {
                                item.SetProperty(BrametraItemSchema.LastModifiedTime, dt);
                                item.SetProperty(BrametraItemSchema.DateTimeCreated, dt);
                            }
                    break;
                case "message-id":
                    item.SetProperty(BrametraEmailMessageSchema.InternetMessageId, value);
                    break;
                case "subject":
                    item.SetProperty(BrametraItemSchema.Subject, value);
                    break;
                default:
                    break;
            }
        }

        private bool IsOkResponse(string[] response)
        {
            if (response == null) return false;
            if (response.Length == 0) return false;
            string lastString = response[response.Length - 1];
            return lastString.ToUpper().Contains(" OK");
        }

        private int FindUid(string str)
        {
            // The digits after "UID " are read up to the first non-digit, e.g. "* 5 FETCH (UID
            // 1234 RFC822.SIZE 99" gives 1234; a line with "UID" but no digits after it makes
            // Int32.Parse throw.
            int index = str.IndexOf("UID");
            if (index == -1) return 0;
            var sb = new StringBuilder();
            // The search starts 4 characters after "UID", which skips "UID" and the following
            // space.
            for (int i = index + 4; i < str.Length; ++i)
            {
                if (Char.IsDigit(str[i]))
                {
                    sb.Append(str[i]);
                }
                else
                {
                    if (sb.Length > 0)
                    {
                        break;
                    }
                }
            }

            return Int32.Parse(sb.ToString());
        }

        private ImapItem CreateItem(Chilkat.Email email)
        {
            var converter = new ChilkatEmailToImapItemConverter(this, imapClient_, Logger);
            return converter.Convert(email);
        }

        internal override BrametraFindItemsResults<BrametraItem> FindItems(BrametraWellKnownFolderName parentFolderName, BrametraSimpleSearchFilter simpleSearchFilter, BrametraItemView view)
        {
            throw new NotImplementedException();
        }

        internal override BrametraFindItemsResults<BrametraItem> FindItems(BrametraWellKnownFolderName parentFolderName, BrametraItemView view)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Items are fetched by worker threads through the request and response queues; the loop
        /// waits until every item has arrived, failed with errors skipped, or was filtered out.
        /// </summary>
        public override List<BrametraItem> BindToItems(IEnumerable<BrametraItem> items, BrametraPropertySet propertySet)
        {
            // Both queues are cleared so leftovers from an earlier call are not counted against
            // this call's total.
            itemsToFetchQueue_.Clear();
            itemsFetchedQueue_.Clear();

            // Workers are started once and reused; Close stops them and clears the list so the
            // next call starts new ones.
            if (fetchingThreads_.Count == 0)
            {
                RunFetchingThreads();
            }

            var result = new List<BrametraItem>();
            var requests = SplitToRequestList(items.ToList());
            foreach (var request in requests)
            {
                itemsToFetchQueue_.Put(request);
            }

            // The expected count drops for every skipped error or filtered item, so the loop ends
            // when results plus skipped equal the input count.
            int totalCount = items.ToList().Count;
            ImapFetchingResponse response = null;
            while (result.Count != totalCount)
            {
                response = itemsFetchedQueue_.Get();
                if (response != null)
                {
                    if (response.Exception != null)
                    {
                        if (Config.SkipOverReadingErrors)
                        {
                            OnSendProgressMessage?.Invoke(response.Exception.Message);
                            totalCount--;
                        }
                        else
                        {
                            throw new BrametraReadingException(response.Exception.Message, response.Exception);
                        }
                    }
                    else
                    {
                        var imapItem = response.Item;
                        if (IsFilterPassed(imapItem))
                        {
                            result.Add(imapItem);
                        }
                        else
                        {
                            totalCount--;
                        }

                        OnItemsDownloaded?.Invoke(1);
                    }
                }
                else
                {
                    // An empty queue with no live worker means nothing can arrive any more;
                    // without this check the loop would wait forever.
                    if (AllThreadsFinished())
                    {
                        throw new BrametraConnectionException("Connection issue occured");
                    }
                    SendThreadStates();
                    // Polling every second also passes worker status messages on to the progress
                    // handler.
                    Thread.Sleep(1000);
                }
            }
            // NOOP on the main connection keeps it from timing out while only workers were active.
            imapClient_.Noop();

            return result;
        }

        private bool AllThreadsFinished()
        {
            foreach (var thread in fetchingThreads_)
            {
                if (thread.Value.IsAlive)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// All items are assumed to share the first item's folder; an empty list makes items[0]
        /// throw.
        /// </summary>
        private List<ImapFetchingRequest> SplitToRequestList(List<BrametraItem> items)
        {
            var list = new List<ImapFetchingRequest>();
            var uids = new List<ImapItemId>();
            ImapFolderId folderId = ((ImapItem)items[0]).ParentFolderId;
            foreach (var item in items)
            {
                uids.Add(((ImapItemId)item.Id));
                // Requests hold ItemsPerRequest ids each, e.g. 250 items at 100 per request give
                // requests of 100, 100 and 50.
                if (uids.Count >= imapConfig_.ItemsPerRequest)
                {
                    list.Add(new ImapFetchingRequest(folderId, uids));
                    uids = new List<ImapItemId>();
                }
            }

            if (uids.Count > 0)
            {
                list.Add(new ImapFetchingRequest(folderId, uids));
            }

            return list;
        }

        private void SendThreadStates()
        {
            string str = null;
            while (true)
            {
                str = threadStateQueue_.Get();
                if (str == null) break;
                OnSendProgressMessage?.Invoke(str);
            }
        }

        /// <summary>
        /// Dates compare by local calendar day: On needs the same day, After includes its day,
        /// Before excludes its day. The Created filter is used when set, otherwise Sent.
        /// </summary>
        private bool IsFilterPassed(ImapItem item)
        {
            if (Config.SimpleSearchFilter != null)
            {
                // With a filter set, an item without a creation date never passes.
                if (item.DateTimeCreated == null) return false;
                var dt = item.DateTimeCreated.Value;
                var localDt = dt.ToLocalTime();
                var filter = Config.SimpleSearchFilter.Created.IsSet() ? Config.SimpleSearchFilter.Created : Config.SimpleSearchFilter.Sent;
                if (filter.On != null)
                {
                    if (filter.On.Value.Date != localDt.Date) return false;
                }
                if (filter.After != null)
                {
                    if (localDt.Date < filter.After.Value.Date) return false;
                }
                if (filter.Before != null)
                {
                    if (localDt.Date >= filter.Before.Value.Date) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The MIME string length counts characters, not encoded bytes; when it is empty the
        /// email's Size is used instead, with negatives treated as 0.
        /// </summary>
        void UpdateTotalBytesReceivedWithEmailSize(Chilkat.Email email)
        {
            string s = email.GetMime();
            uint size = 0;
            if (!string.IsNullOrEmpty(s))
            {
                size = (uint)s.Length;
            }
            else
            {
                size = (uint)(email.Size > 0 ? email.Size : 0);
            }
            lock (totalBytesReceivedLock_)
            {
                totalBytesReceived_ += size;
            }
        }

        public override void CopyItems(IEnumerable<BrametraItem> items, BrametraFolderId destFolderId)
        {
            foreach (var item in items)
            {
                try
                {
                    var newItem = item.Copy(destFolderId);
                    OnItemSaved?.Invoke(item.Size);
                }
                catch (BrametraConnectionException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    if (Config.SkipOverSavingErrors)
                    {
                        OnSavingItemFailed?.Invoke(e, item, "Cannot save an item");
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }

        public override void DeleteItems(IEnumerable<BrametraItemId> itemIds, BrametraDeleteMode deleteMode)
        {
            throw new NotImplementedException();
        }

        public override BrametraFolder CreateFolder(string displayName, string folderClass, BrametraWellKnownFolderName? wellKnownFolderName, BrametraFolderId parentFolderId)
        {
            // The new name is parent plus separator plus display name, e.g. "Archive" under
            // "INBOX" with '.' gives "INBOX.Archive"; under the root it is just the name.
            string parentFolderFullName = ((ImapFolderId)parentFolderId).FullName;
            string fullName = parentFolderFullName;
            if (fullName != "") fullName += imapClient_.SeparatorChar;
            fullName += displayName;
            imapClient_.CreateMailbox(fullName);

            var folderId = new ImapFolderId(this, fullName);
            var folder = new ImapFolder(this, folderId, "");
            folder.SetProperty(BrametraFolderSchema.FolderClass, folderClass);
            folder.SetProperty(BrametraFolderSchema.DisplayName, displayName);

            return folder;
        }

        internal override BrametraFolder CreateFolder(BrametraWellKnownFolderName wellknownFolderName, BrametraFolderId parentFolderId)
        {   
            BrametraFolder createdFolder = null;
            switch (wellknownFolderName)
            {
                case BrametraWellKnownFolderName.DeletedItems:
                    createdFolder = this.CreateFolder("Trash", "IPF.Note", BrametraWellKnownFolderName.DeletedItems, parentFolderId);
                    break;
                case BrametraWellKnownFolderName.SentItems:
                    createdFolder = this.CreateFolder("Sent", "IPF.Note", BrametraWellKnownFolderName.SentItems, parentFolderId);
                    break;
                case BrametraWellKnownFolderName.Drafts:
                    createdFolder = this.CreateFolder("Drafts", "IPF.Note", BrametraWellKnownFolderName.Drafts, parentFolderId);
                    break;
                case BrametraWellKnownFolderName.JunkEmail:
                    createdFolder = this.CreateFolder("Spam", "IPF.Note", BrametraWellKnownFolderName.JunkEmail, parentFolderId);
                    break;
                case BrametraWellKnownFolderName.Calendar:
                    createdFolder = this.CreateFolder("Calendar", "IPF.Appointment", BrametraWellKnownFolderName.Calendar, parentFolderId);
                    break;
                case BrametraWellKnownFolderName.Contacts:
                    createdFolder = this.CreateFolder("Contacts", "IPF.Contact", BrametraWellKnownFolderName.Contacts, parentFolderId);
                    break;
                case BrametraWellKnownFolderName.Notes:
                    createdFolder = this.CreateFolder("Notes", "IPF.StickyNote", BrametraWellKnownFolderName.Notes, parentFolderId);
                    break;
                case BrametraWellKnownFolderName.Inbox:
                case BrametraWellKnownFolderName.Journal:
                case BrametraWellKnownFolderName.Outbox:
                default:
                    break;
            }
            // The created folder is recorded as the well-known one so later lookups by that name
            // find it.
            if (createdFolder != null)
            {
                this.SaveWellknownFolder(wellknownFolderName, ((ImapFolderId)createdFolder.Id).FullName);
            }
            return createdFolder;
        }

        internal override void LoadAttachments(IEnumerable<BrametraAttachment> attachments)
        {
            foreach (BrametraAttachment attach in attachments)
            {
                var fileAttachment = attach as ImapFileAttachment;
                if (fileAttachment != null)
                {
                    var attachId = (ImapAttachmentId)fileAttachment.Id;
                    var item = (ImapItem)fileAttachment.Owner;
                    if (attachId.IsRelatedItem)
                    {
                        fileAttachment.Name = item.Email.GetRelatedFilename(attachId.AttachIndex);
                        fileAttachment.Content = item.Email.GetRelatedData(attachId.AttachIndex);
                        fileAttachment.ContentId = item.Email.GetRelatedContentID(attachId.AttachIndex);
                        fileAttachment.ContentLocation = item.Email.GetRelatedContentLocation(attachId.AttachIndex);
                        fileAttachment.ContentType = item.Email.GetRelatedContentType(attachId.AttachIndex);
                    }
                    else
                    {
                        fileAttachment.Name = imapClient_.GetMailAttachFilename(item.Email, attachId.AttachIndex);
                        fileAttachment.Content = imapClient_.FetchAttachmentBytes(item.Email, attachId.AttachIndex);
                        fileAttachment.ContentType = item.Email.GetAttachmentContentType(attachId.AttachIndex);
                    }
                }
            }
        }

        internal override void LoadAttachments(List<BrametraItem> items, HashSet<BrametraItem> failedItems)
        {
            foreach (var item in items)
            {
                item.LoadAttachments();
            }
        }

        internal override void DeleteFolder(BrametraFolderId folderId, BrametraDeleteMode deleteMode)
        {
            var imapFolderId = (ImapFolderId)folderId;
            imapClient_.DeleteMailbox(imapFolderId.FullName);
        }

        /// <summary>
        /// Only subfolders without a well-known name are deleted; then every message is marked
        /// deleted and expunged, and the mailbox is closed, so the next operation must select it
        /// again.
        /// </summary>
        internal override void EmptyFolder(BrametraFolderId folderId, BrametraDeleteMode deleteMode, bool deleteSubFolders)
        {
            if (deleteSubFolders)
            {
                var folders = FindFolders(folderId, new BrametraFolderView(300));
                foreach (var folder in folders)
                {
                    if (folder.WellKnownFolderName == null)
                    {
                        this.DeleteFolder(folder.Id, deleteMode);
                    }
                }
            }

            this.SelectImapMailbox(folderId);
            var messageSet = imapClient_.GetAllUids();
            imapClient_.SetFlags(messageSet, "Deleted", 1);
            imapClient_.ExpungeAndClose();
        }

        internal override BrametraItem BindToItem(BrametraItem item, BrametraPropertySet propertySet)
        {
            var items = new List<BrametraItem>();
            items.Add(item);
            var results = this.BindToItems(items, propertySet);
            if ((results == null) || (results.Count == 0))
            {
                return null;
            }

            return results[0];
        }

        internal override void SaveItem(BrametraItem item, BrametraFolderId destFolderId)
        {
            var converter = new BrametraItemToChilkatEmailConverter();
            var chilkatEmail = converter.Convert(item);

            // The Seen flag is taken from the item so read state survives the copy; the item then
            // takes the new UID in the destination.
            imapClient_.AppendSeen = item.IsRead;
            imapClient_.AppendMail(((ImapFolderId)destFolderId).FullName, chilkatEmail);
            ((ImapItem)item).SetId(new ImapItemId(imapClient_.UidValidity, imapClient_.AppendUid));
            ((ImapItem)item).ParentFolderId = (ImapFolderId)destFolderId;

            if (pi_ != null)
            {
                pi_.DataDownloaded["items"]++;
            }
        }

        internal override BrametraItem CopyItem(BrametraItem item, BrametraFolderId destFolderId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The copy happens before the hard delete, so if copying throws the source item stays.
        /// </summary>
        internal override BrametraItem MoveItem(BrametraItem item, BrametraFolderId destFolderId)
        {
            BrametraItem toReturn = item.Copy(destFolderId);
            item.Delete(BrametraDeleteMode.HardDelete);
            return toReturn;
        }

        internal override void DeleteItem(BrametraItem item, BrametraDeleteMode deleteMode)
        {
            var imapItem = item as ImapItem;
            this.SelectImapMailbox(imapItem.ParentFolderId);
            imapClient_.SetFlag(((ImapItemId)imapItem.Id).Uid, true, "\\Deleted", 1);
            imapClient_.Expunge();
        }

        public override BrametraItem CreateItem(string itemClass)
        {
            BrametraItem item = null;
            if (itemClass == "IPM.Note" || itemClass == "IPM.Note.SMIME.MultipartSigned" || itemClass == "IPM.StickyNote")
            {
                item = new ImapEmailMessage(this, new Chilkat.Email());
            }
            else if (itemClass == "IPM.Appointment")
            {
                item = new ImapAppointment(this, new Chilkat.Email());
            }
            else if (itemClass == "IPM.Contact")
            {
                item = new ImapContact(this, new Chilkat.Email());
            }
            if (item == null)
            {
                throw new NotImplementedException("ImapDataService::CreateItem");
            }
            item.ItemClass = itemClass;

            return item;
        }

        internal override bool SkipFolderToRead(string folderClass, string displayName, BrametraWellKnownFolderName? wellKnownFolderName)
        {
            // Folders without a class are never read.
            if (folderClass == null) return true;
            if (folderClass == "IPF.Note")
            {
                if (displayName == "Sync Issues" || displayName == "SmsAndChatsSync")
                {
                    return true;
                }
            }

            return false;
        }

        internal override bool SkipFolderToSave(BrametraFolderId parentFolderId, string folderClass, string displayName, BrametraWellKnownFolderName? wellKnownFolderName)
        {
            return false;
        }

        /// <summary>
        /// Mail and notes are always saved; contacts and appointments only when importing them is
        /// enabled; other classes are skipped.
        /// </summary>
        internal override bool SkipItemToSave(string itemClass)
        {
            switch (itemClass)
            {
                case "IPM.Note":
                case "IPM.Note.SMIME.MultipartSigned":
                case "IPM.StickyNote":
                    return false;
                case "IPM.Appointment":
                case "IPM.Contact":
                    return !imapConfig_.ImportContactAndCalendarItems;
                default:
                    return true;
            }
        }

        internal override bool CanFolderBeCleared(BrametraFolder folder)
        {
            return (!SkipFolderToRead(folder.FolderClass, folder.DisplayName, folder.WellKnownFolderName)) ;
        }

        internal override bool CanFolderBeDeleted(BrametraFolder folder)
        {
            return folder.WellKnownFolderName == null;
        }
    }
}
