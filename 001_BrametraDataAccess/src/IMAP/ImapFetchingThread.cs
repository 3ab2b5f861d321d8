using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Chilkat;
using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.IMAP
{
    /// <summary>
    /// Worker that pulls fetch requests from a shared queue, downloads them over one IMAP
    /// connection and puts results or per-item errors on the fetched queue; connection state
    /// changes go to the state queue as text.
    /// </summary>
    internal class ImapFetchingThread
    {
        #region Members
        ImapDataService imapDataService_;
        ImapConfig imapConfig_;
        ImapClient imapClient_;
        SynchronizedQueue<ImapFetchingRequest> itemsToFetchQueue_;
        SynchronizedQueue<ImapFetchingResponse> itemsFetchedQueue_;
        SynchronizedQueue<string> threadStateQueue_;
        string threadId_ = "";
        bool connectionErrorSent_;
        string oAuth2BearerToken_;
        string oAuth2RefreshToken_;
        BrametraLogger logger_;
        bool stop_;

        /// <summary>
        /// Per single-item request: a lone UID that fails this many times is reported as an error
        /// instead of being queued again.
        /// </summary>
        int maxAttemptsPerRequest = 3;
        /// <summary>
        /// Reconnect budget for Run; it is restored to full each time an email is delivered, so
        /// only consecutive failed connections use it up.
        /// </summary>
        const int maxAttemptCount_ = 3;
        int attemptCount_ = maxAttemptCount_;
        #endregion
        #region Constructor
        public ImapFetchingThread(ImapDataService imapDataService, BrametraLogger logger, ImapConfig imapConfig,
            SynchronizedQueue<ImapFetchingRequest> itemsToFetchQueue, SynchronizedQueue<ImapFetchingResponse> itemsFetchedQueue,
            string oAuth2RefreshToken, SynchronizedQueue<string> threadStateQueue, string threadId)
        {
            imapDataService_ = imapDataService;
            imapConfig_ = imapConfig;
            itemsToFetchQueue_ = itemsToFetchQueue;
            itemsFetchedQueue_ = itemsFetchedQueue;
            threadStateQueue_ = threadStateQueue;
            oAuth2RefreshToken_ = oAuth2RefreshToken;
            logger_ = logger;
            threadId_ = threadId;
        }
        #endregion
        #region Methods
        internal void Stop()
        {
            stop_ = true;
        }
        /// <summary>
        /// Connects, fetches until a failure escapes, then waits a second and reconnects, up to
        /// maxAttemptCount_ times in a row without a successful download.
        /// </summary>
        internal void Run()
        {
            string threadStateMessage = "";
            attemptCount_ = maxAttemptCount_;
            while (attemptCount_ > 0)
            {
                try
                {
                    Connect();
                    // Cleared after a good connect so the next connection failure is reported
                    // again.
                    connectionErrorSent_ = false;
                    logger_.LogInfo("Connection is established.");
                    threadStateMessage = String.Format("{0} - Connection is established.", Thread.CurrentThread.Name);
                    threadStateQueue_.Put(threadStateMessage);

                    FetchItems();
                    if(stop_)
                    {
                        Disconnect();
                        return;
                    }
                }
                catch(BrametraConnectionException ex)
                {
                    ProcessConnectionException(ex);
                }
                catch (Exception ex)
                {
                    logger_.LogError(ex);
                    Disconnect();
                }
                if (stop_)
                    return;
                Thread.Sleep(1000);
                // Counts down only after a failed cycle; FetchItems loops forever otherwise, so
                // reaching here means an exception or a stop.
                --attemptCount_;
            }
        }
        /// <summary>
        /// Logs and reports a connection error only once per failure streak, so repeated reconnect
        /// attempts do not flood the log or the state queue.
        /// </summary>
        void ProcessConnectionException(BrametraConnectionException ex)
        {
            try
            {
                if (!connectionErrorSent_)
                {
                    logger_.LogError(ex);
                    connectionErrorSent_ = true;
                    string threadStateMessage = String.Format("{0} - {1}", Thread.CurrentThread.Name, 
                                                                    StringUtils.ExtractConnectionErrorDescription(ex));
                    threadStateQueue_.Put(threadStateMessage);
                }
                Disconnect();
            }
            catch { }
        }
        /// <summary>
        /// Close failures are ignored and the client is always dropped, so the next Connect builds
        /// a fresh one.
        /// </summary>
        void Disconnect()
        {
            if (imapClient_ != null)
            {
                try
                {
                    imapClient_.Close();
                }
                catch { }
                imapClient_ = null;
            }
        }
        /// <summary>
        /// Reuses a connected client; a new or disconnected one is logged in again, refreshing the
        /// OAuth2 token first because a bearer token may have expired.
        /// </summary>
        void Connect()
        {
            if (imapClient_ == null)
            {
                imapClient_ = new ImapClient(threadId_);
                imapClient_.SessionLogPath = imapConfig_.SessionLogPath;
            }
            if (!imapClient_.IsConnected)
            {
                if (UseOAuth2Authentication())
                    ObtainBearerToken();
                imapClient_.Connect(imapConfig_.Url, imapConfig_.Port, imapConfig_.Security, imapConfig_.Timeout);
                if (UseOAuth2Authentication())
                    imapClient_.LoginUsingOAuth2(oAuth2BearerToken_);
                else
                    imapClient_.LoginUsingNormalPassword(imapConfig_.Username, imapConfig_.Password);
                // Attachments are downloaded with the message so the converter can count and wrap
                // them without another round trip.
                imapClient_.AutoDownloadAttachments = true;
            }
        }
        void ObtainBearerToken()
        {
            var oauth2X = OAuth2Factory.CreateOAuth2(imapConfig_, logger_);
            oAuth2BearerToken_ = oauth2X.ObtainBearerToken(oAuth2RefreshToken_, true);
            if (String.IsNullOrEmpty(oAuth2BearerToken_))
                throw new BrametraException(String.Format("{0} has not got an access to IMAP account.", WhiteLabelledBuild.CustomValues.ApplicationName));
            // The refresh token may be rotated by the provider, so the newest one is kept for the
            // next reconnect.
            oAuth2RefreshToken_ = oauth2X.GetRefreshToken();
        }
        /// <summary>
        /// A refresh token selects OAuth2; without one the configured user name and password are
        /// used.
        /// </summary>
        bool UseOAuth2Authentication()
        {
            return !String.IsNullOrEmpty(oAuth2RefreshToken_);
        }
        /// <summary>
        /// Endless loop that leaves only on stop or a connection exception; other failures are
        /// handled per request by retrying or splitting it.
        /// </summary>
        void FetchItems()
        {
            ImapFolderId folderId = null;
            ImapFetchingRequest request = null;
            while (true)
            {
                request = itemsToFetchQueue_.Get();
                if (stop_)
                    return;
                // An empty or missing request is not an error; the thread polls again after a
                // second.
                if (request == null || request.ItemIds.Count == 0)
                {
                    Thread.Sleep(1000);
                    continue;
                }
                this.logger_.LogDebug($"Fetching {request.ItemIds.Count} emails: {String.Join(", ", request.ItemIds.Select((itemId)=>itemId.Uid).ToList())}");

                folderId = request.FolderId;
                try
                {
                    // Selecting a mailbox costs a round trip, so it is done only when the request
                    // targets another folder.
                    if (folderId.FullName != imapClient_.SelectedMailbox)
                    {
                        this.logger_.LogDebug($"Select mailbox {folderId.FullName}");
                        imapClient_.SelectMailbox(folderId.FullName);
                        this.logger_.LogDebug($"Mailbox {folderId.FullName} has been selected successfully.");
                    }
                    MessageSet messageSet = new MessageSet();
                    foreach (ImapItemId itemId in request.ItemIds)
                        messageSet.InsertId(itemId.Uid);
                    // The ids are UIDs, not sequence numbers, so they stay valid if other messages
                    // are expunged.
                    messageSet.HasUids = true;
                    this.logger_.LogDebug("Fetching bundle.");
                    var emailBundle = imapClient_.FetchBundle(messageSet);
                    this.logger_.LogDebug($"Fetched {emailBundle.MessageCount} emails.");
                    if (emailBundle != null)
                    {
                        for (int i = 0; i < emailBundle.MessageCount; ++i)
                        {
                            var email = emailBundle.GetEmail(i);
                            // The library puts the UID into this header on fetched messages; it
                            // maps each email back to its request id.
                            int uid = int.Parse(email.GetHeaderField("ckx-imap-uid"));
                            messageSet.RemoveId(uid); // Remove successfully loaded items - what remained will be sent again

                            // A message with 3 or fewer real headers is treated as not found and
                            // reported as an error rather than converted.
                            if (!IsEmailOk(email))
                            {
                                itemsFetchedQueue_.Put(new ImapFetchingResponse(null, 
                                                        new BrametraReadingException(String.Format("The item #{0} was not found on the server.", uid), null)));
                            }
                            else
                            {
                                // A delivered email shows the connection works, so the reconnect
                                // budget is restored.
                                attemptCount_ = maxAttemptCount_;
                                itemsFetchedQueue_.Put(new ImapFetchingResponse(CreateItem(email), null));
                            }
                        }
                        // messageSet now holds messages that were not found and should be requested again
                        if (messageSet.Count > 0)
                        {
                            List<ImapItemId> itemIdsToLoadAgain = new List<ImapItemId>();
                            foreach (ImapItemId itemId in request.ItemIds)
                            {
                                if (messageSet.ContainsId(itemId.Uid))
                                    itemIdsToLoadAgain.Add(itemId);
                            }
                            // Something is wrong, put back the requests to the back end again
                            request = new ImapFetchingRequest(request.FolderId, itemIdsToLoadAgain) { AttemptCount = request.AttemptCount };
                            // If the missing UIDs are due to a timeout, throwing lets
                            // HandleException retry or split the shrunk request instead of just
                            // queuing it again.
                            if (imapClient_.IsTimeoutError())
                                throw new BrametraTimeoutException();
                            HandleException(request, null);
                        }
                    }
                    else
                    {
                        itemsToFetchQueue_.Put(request);
                    }
                }
                catch(Exception ex)
                {
                    logger_.LogError(ex);
                    // Failed requests are requeued, split or reported before a connection
                    // exception is rethrown to Run.
                    HandleException(request, ex);
                    if (ex is BrametraConnectionException)
                        throw;
                }
            }
        }
        ImapItem CreateItem(Email email)
        {
            ChilkatEmailToImapItemConverter converter = new ChilkatEmailToImapItemConverter(imapDataService_, imapClient_, logger_);
            return converter.Convert(email);
        }
        /// <summary>
        /// Only headers not starting with "ckx-imap" are counted, since the library adds those
        /// itself even when the server returned no real message.
        /// </summary>
        bool IsEmailOk(Email email)
        {
            if (email == null)
                return false;
            int headerCount = 0;
            for (int i = 0; i < email.NumHeaderFields; ++i)
            {
                string headerName = email.GetHeaderFieldName(i);
                if (!headerName.StartsWith("ckx-imap"))
                    ++headerCount;
            }
            return headerCount > 3;
        }
        /// <summary>
        /// A single-UID request is retried up to maxAttemptsPerRequest times; a larger one is
        /// halved so one bad message cannot keep a whole batch from loading.
        /// </summary>
        void HandleException(ImapFetchingRequest request, Exception ex)
        {
            if (request.ItemIds.Count == 1)
            {
                ++request.AttemptCount;
                if (request.AttemptCount >= maxAttemptsPerRequest)
                {
                    itemsFetchedQueue_.Put(new ImapFetchingResponse(null, new BrametraReadingException(String.Format("Cannot download an item (UID: #{0}) from the server.", request.ItemIds[0].Uid), ex)));
                    return;
                }
                itemsToFetchQueue_.Put(request);
            }
            else
            {
                logger_.LogInfo("Split request list into smaller ones.");
                foreach (ImapFetchingRequest req in SplitRequestListIntoSmallerOnes(request.FolderId, request.ItemIds))
                    itemsToFetchQueue_.Put(req);
            }
        }
        /// <summary>
        /// Cuts the ids into chunks of Count / 2, e.g. 5 ids give chunks of 2, 2 and 1; order is
        /// kept.
        /// </summary>
        List<ImapFetchingRequest> SplitRequestListIntoSmallerOnes(ImapFolderId folderId, List<ImapItemId> itemIds)
        {
            int p = itemIds.Count / 2;
            List<ImapFetchingRequest> result = new List<ImapFetchingRequest>();
            List<ImapItemId> itemIdList = new List<ImapItemId>();
            foreach (var item in itemIds)
            {
                itemIdList.Add(item);
                if (itemIdList.Count >= p)
                {
                    result.Add(new ImapFetchingRequest(folderId, itemIdList));
                    itemIdList = new List<ImapItemId>();
                }
            }
            if (itemIdList.Count > 0)
                result.Add(new ImapFetchingRequest(folderId, itemIdList));
            return result;
        }
        #endregion
    }
}
