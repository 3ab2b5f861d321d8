using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.Exchange.WebServices.Data;
using System.Threading;
using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.EWS
{
    /// <summary>
    /// One worker that connects to Exchange, drains the shared request queue, and reports results
    /// and state through the response and state queues until stopped or out of attempts.
    /// </summary>
    internal class EwsWorkerThread
    {
        /// <summary>
        /// Set when a batch hit server-busy or throttling errors, which makes the worker exit
        /// instead of retrying.
        /// </summary>
        public bool IsServerBusyExceptionHappened { get; private set; }

        private EwsConfig ewsConfig_;
        private EwsClient ewsClient_;
        private SynchronizedQueue<EwsDownloadRequest> downloadRequestQueue_;
        private SynchronizedQueue<EwsDownloadResponse> downloadResponseQueue_;
        private SynchronizedQueue<string> threadStateQueue_;
        private bool connectionErrorSent_ = false;
        private BrametraLogger logger_;
        private bool stop_ = false;

        /// <summary>
        /// Counts down on each failed pass of the run loop and is reset to the maximum whenever a
        /// bind or load returns any responses, so only consecutive failures end the worker.
        /// </summary>
        private int attemptCount_ = maxAttemptCount_;
        private const int maxAttemptCount_ = 3;

        Thread _thread;
        public DateTime? FinishTime { get; private set; }
        public bool IsAlive { get { return _thread != null && _thread.IsAlive; } }

        private int _threadNumber;
        private EwsMailbox _selectedMailbox;
        public EwsWorkerThread(int threadNumber, BrametraLogger logger, EwsConfig ewsConfig,
            SynchronizedQueue<EwsDownloadRequest> downloadRequestQueue,
            SynchronizedQueue<EwsDownloadResponse> downloadResponseQueue,
            SynchronizedQueue<string> threadStateQueue,
            EwsMailbox selectedMailbox)
        {
            _threadNumber = threadNumber;
            ewsConfig_ = ewsConfig;
            downloadRequestQueue_ = downloadRequestQueue;
            downloadResponseQueue_ = downloadResponseQueue;
            threadStateQueue_ = threadStateQueue;
            logger_ = logger;

            _selectedMailbox = selectedMailbox;
        }

        /// <summary>
        /// Each call creates a fresh background thread and clears FinishTime, so a finished worker
        /// can be restarted.
        /// </summary>
        internal void Start()
        {
            FinishTime = null;
            _thread = new Thread(_Run);
            _thread.Name = String.Format("Worker thread #{0}", _threadNumber);
            _thread.IsBackground = true;
            _thread.Start();
        }

        /// <summary>
        /// Only sets a flag; the thread notices it after the current batch or the next queue poll,
        /// not at once.
        /// </summary>
        internal void Stop()
        {
            stop_ = true;
        }

        /// <summary>
        /// Runs up to three connect-and-download passes, pausing one second between them;
        /// FinishTime is set on every exit path.
        /// </summary>
        private void _Run()
        {
            string msg = "";

            attemptCount_ = maxAttemptCount_;
            IsServerBusyExceptionHappened = false;
            try
            {
                while (attemptCount_ > 0)
                {
                    try
                    {
                        Connect();
                        // A successful connect re-arms the one-time connection error report in
                        // ProcessConnectionException.
                        connectionErrorSent_ = false;
                        logger_.LogInfo("Connection is established.");
                        msg = String.Format("{0} - Connection is established.", Thread.CurrentThread.Name);
                        threadStateQueue_.Put(msg);

                        DownloadItems();

                        if (stop_)
                        {
                            Disconnect();
                            return;
                        }
                    }
                    catch (BrametraOAuth2AuthenticationException ex)
                    {
                        logger_.LogInfo("OAuth2AuthenticationException occured on worker thread while downloading item or attachment.");
                        logger_.LogError(ex);
                        Disconnect();
                        return;
                    }
                    catch (BrametraServerBusyException ex)
                    {
                        IsServerBusyExceptionHappened = true;
                        logger_.LogInfo("ServerBusyException occured on worker thread while downloading item or attachment.");
                        logger_.LogError(ex);
                        Disconnect();
                        return;
                    }
                    catch (BrametraConnectionException ex)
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
                    attemptCount_ -= 1;
                }
            }
            finally
            {
                FinishTime = DateTime.Now;
            }
        }

        /// <summary>
        /// Reports a connection error to the state queue once per run of failures, so a flapping
        /// link does not flood it, then drops the client so the next pass rebuilds it.
        /// </summary>
        private void ProcessConnectionException(BrametraConnectionException ex)
        {
            try
            {
                if (!connectionErrorSent_)
                {
                    logger_.LogError(ex);
                    connectionErrorSent_ = true;
                    threadStateQueue_.Put(String.Format("{0} - {1}", Thread.CurrentThread.Name,
                        StringUtils.ExtractConnectionErrorDescription(ex)));
                }
                Disconnect();
            }
            catch 
            { 
                // Do nothing here. Because this error is not critical. And we should simply try to 
                // reconnect again.
            }
        }

        private void Connect()
        {
            if (ewsClient_ == null)
                ewsClient_ = new EwsClient(ewsConfig_, logger_);
            ewsClient_.Connect();
        }

        /// <summary>
        /// Dropping the client makes the next Connect create a new one instead of reusing a broken
        /// session.
        /// </summary>
        private void Disconnect()
        {
            ewsClient_ = null;
        }

        /// <summary>
        /// Loops until stopped. A null from the queue means it is empty, and the worker polls again
        /// after a second.
        /// </summary>
        private void DownloadItems()
        {
            EwsDownloadRequest request = null; 
            while (true)
            {
                request = downloadRequestQueue_.Get();
                if (stop_)
                    return;

                if (request == null)
                {
                    Thread.Sleep(1000);
                    continue;
                }
                try
                {
                    if (request.ItemIds != null)
                        BindToItems(request);
                    else
                        LoadAttachments(request);
                }
                catch (BrametraConnectionException ex)
                {
                    // An XML parse failure comes from a bad response and is treated like any
                    // per-request error. Other connection errors put the request back so no work
                    // is lost, then rethrow to force a reconnect.
                    if (ex.InnerException != null && ex.InnerException is XmlException)
                    {
                        logger_.LogError(ex.InnerException);
                        HandleException(request, ex);
                    }
                    else
                    {
                        downloadRequestQueue_.Put(request);
                        throw;
                    }
                }
                catch (Exception ex)
                {
                    logger_.LogError(ex);
                    HandleException(request, ex);
                }
            }
        }

        /// <summary>
        /// A single-id request is retried up to three times on connection errors and then reported
        /// as failed. A multi-id request is split in half and requeued, so a bad id is isolated
        /// after about log2(n) rounds.
        /// </summary>
        private void HandleException(EwsDownloadRequest request, Exception ex)
        {
            if (request.ItemIds == null)
            {
                if (request.AttachmentIds.Count == 1)
                {
                    if (ex is BrametraConnectionException)
                    {
                        if (request.Attempt < maxAttemptCount_)
                        {
                            request.Attempt += 1;
                            downloadRequestQueue_.Put(request);
                            return;
                        }
                        else
                        {
                            PutErrorResponse(request.AttachmentIds[0], ex.Message, null);
                            // Rethrowing here hands a non-XML connection failure to _Run, which
                            // reconnects.
                            if (ex.InnerException != null && ex.InnerException is XmlException)
                            {
                                // As this XmlException occurs on a client (Brametra.DataAccess.EWS.dll assembly) but not
                                // on the Exchange server, we should skip this error so as not to skip further processing
                                // of all other items and folders. 
                            }
                            else throw ex;
                        }
                    }
                    else
                    {
                        PutErrorResponse(request.AttachmentIds[0], ex.Message, null);
                        return;
                    }
                } else
                {
                    // If there are more than one item in a request, but we still have a failure, than split the 
                    // request into smaller ones, and put them to the queue again: 
                    logger_.LogInfo("Split request list into smaller ones.");
                    var requests = SplitRequestListIntoSmallerOnes(request.AttachmentIds);
                    foreach (EwsDownloadRequest req in requests)
                    {
                        if (req != null)
                            downloadRequestQueue_.Put(req);
                    }
                }
            }
            else if(request.ItemIds.Count == 1)
            {
                if (ex is BrametraConnectionException)
                {
                    if (request.Attempt < maxAttemptCount_)
                    {
                        request.Attempt += 1;
                        downloadRequestQueue_.Put(request);
                        return;
                    }
                    else
                    {
                        PutErrorResponse(request.ItemIds[0], ex.Message, null);
                        if (ex.InnerException != null && ex.InnerException is XmlException)
                        {
                            // As this XmlException occurs on a client (Brametra.DataAccess.EWS.dll assembly) but not
                            // on the Exchange server, we should skip this error so as not to skip further processing
                            // of all other items and folders. 
                        }
                        else throw ex;
                    }
                }
                else
                {
                    PutErrorResponse(request.ItemIds[0], ex.Message, null);
                    return;
                }
            } else
            { // If there are more than one item in a request, but we still have a failure, than split the 
                // request into smaller ones, and put them to the queue again: 
                RequestItems(request.ItemIds, request.PropertySet);
            }
        }

        private void RequestItems(List<ItemId> itemIds, PropertySet propertySet)
        {
            logger_.LogInfo("Split request list into smaller ones.");
            var requests = SplitRequestListIntoSmallerOnes(itemIds, propertySet);
            foreach (EwsDownloadRequest req in requests)
            {
                if (req != null)
                    downloadRequestQueue_.Put(req);
            }
        }

        private void RequestAttachments(List<string> attachmentIds)
        {
            logger_.LogInfo("Split request list into smaller ones.");
            var requests = SplitRequestListIntoSmallerOnes(attachmentIds);
            foreach (EwsDownloadRequest req in requests)
            {
                if(req != null)
                    downloadRequestQueue_.Put(req);
            }
        }

        /// <summary>
        /// Cuts the list into chunks of Count/2 ids. For example, 5 ids give halfListCount 2 and
        /// chunks of 2, 2 and 1; 2 ids give two singletons. With one id halfListCount is 0, so each
        /// id becomes its own request.
        /// </summary>
        private List<EwsDownloadRequest> SplitRequestListIntoSmallerOnes(List<ItemId> itemIds, PropertySet propertySet)
        {
            int halfListCount = itemIds.Count / 2;
            List<EwsDownloadRequest> requests = new List<EwsDownloadRequest>();
            List<ItemId> fromList = new List<ItemId>();
            foreach(ItemId itemId in itemIds)
            {
                fromList.Add(itemId);
                if (fromList.Count >= halfListCount)
                {
                    requests.Add(new EwsDownloadRequest(fromList, propertySet));
                    fromList = new List<ItemId>();
                }
            }
            if (fromList.Count > 0)
                requests.Add(new EwsDownloadRequest(fromList, propertySet));
            return requests;
        }

        private List<EwsDownloadRequest> SplitRequestListIntoSmallerOnes(List<string> attachmentIds)
        {
            int halfListCount = attachmentIds.Count / 2;
            List<EwsDownloadRequest> requests = new List<EwsDownloadRequest>();
            List<string> fromList = new List<string>();
            foreach (string attachmentId in attachmentIds)
            {
                fromList.Add(attachmentId);
                if (fromList.Count >= halfListCount)
                {
                    requests.Add(new EwsDownloadRequest(fromList));
                    fromList = new List<string>();
                }
            }
            if (fromList.Count > 0)
                requests.Add(new EwsDownloadRequest(fromList));
            return requests;
        }

        /// <summary>
        /// Sends a one-entry response carrying only the error, so the consumer still gets an
        /// outcome for the id.
        /// </summary>
        private void PutErrorResponse(ItemId itemId, string errorMessage, ServiceError? errorCode)
        {
            EwsDownloadResponse response = new EwsDownloadResponse();
            response.ItemResponses.Add(new EwsDownloadItemResponse(itemId, null, errorMessage, errorCode));
            downloadResponseQueue_.Put(response);
        }

        private void PutErrorResponse(string attachmentId, string errorMessage, ServiceError? errorCode)
        {
            EwsDownloadResponse response = new EwsDownloadResponse();
            response.AttachmentResponses.Add(new EwsDownloadAttachmentResponse(attachmentId, null, errorMessage, errorCode));
            downloadResponseQueue_.Put(response);
        }

        /// <summary>
        /// Binds a batch of items. Responses are matched to request.ItemIds by position, so the
        /// i-th response belongs to the i-th id.
        /// </summary>
        private void BindToItems(EwsDownloadRequest request)
        {
            Dictionary<ServiceError, int> errorTypes = new Dictionary<ServiceError, int>();

            var response = new EwsDownloadResponse();
            var responses = ewsClient_.BindToItems(request.ItemIds, request.PropertySet);
            // Any response at all proves the connection works, so the reconnect budget is
            // restored.
            if (responses.Count > 0)
                attemptCount_ = maxAttemptCount_;

            List<ItemId> itemsToRetry = new List<ItemId>();
            for (int i = 0; i < responses.Count; i++)
            {
                GetItemResponse itemResponse = responses[i];
                errorTypes.Increment(itemResponse.ErrorCode);
                if (itemResponse.Result != ServiceResult.Success)
                {
                    // One throttled entry fails the whole batch, and no partial results are sent
                    // for it.
                    if (itemResponse.ErrorCode == ServiceError.ErrorServerBusy ||
                        (long)itemResponse.ErrorCode == 0x107 ||    // Throttling Policy violation Error
                        (long)itemResponse.ErrorCode == 0x1BE)      // There was a problem processing one or multiple requests.
                    {
                        // This logs the attachment count, which is always zero here, not the item
                        // count.
                        logger_.LogInfo(String.Format("Got {0} responses: {1}.", response.AttachmentResponses.Count, String.Join(",",errorTypes)));
                        throw new BrametraServerBusyException("Unable to get items. There may be a permissions problem, or the mailbox is throttled.");
                    }
                }
                if(IsTransientIssue(itemResponse))
                {
                    // In a batch, ids with transient errors are requeued as smaller requests while
                    // the rest are returned. A lone id gets its error filed directly so it cannot
                    // loop forever.
                    if (request.ItemIds.Count > 1)
                    { // Download all other items and present the item with transient issue for retry 
                        logger_.LogWarning(String.Format("Cannot bind the item {0}: {1} - {2}", 
                            request.ItemIds[i], itemResponse.ErrorCode, itemResponse.ErrorMessage));
                        itemsToRetry.Add(request.ItemIds[i]);
                    } else
                    { // File the error as it is for only item in a response
                        response.ItemResponses.Add(new EwsDownloadItemResponse(request.ItemIds[i],
                            itemResponse.Item, FormatErrorMessage(itemResponse), itemResponse.ErrorCode));
                    }
                }
                else
                    response.ItemResponses.Add(new EwsDownloadItemResponse(request.ItemIds[i],
                        itemResponse.Item, FormatErrorMessage(itemResponse), itemResponse.ErrorCode));
            }

            if (itemsToRetry.Count > 0)
                RequestItems(itemsToRetry, request.PropertySet);

            logger_.LogInfo(String.Format("Got {0} responses: {1}.", response.ItemResponses.Count, String.Join(",", errorTypes)));
            // Nothing is sent when every item was requeued for retry.
            if (response.ItemResponses.Count > 0)
                downloadResponseQueue_.Put(response);
        }

        /// <summary>
        /// Swaps the server text for a fixed message for known error codes, and only on failed
        /// responses.
        /// </summary>
        private string FormatErrorMessage(ServiceResponse response)
        {
            var knownErrors = new Dictionary<ServiceError, string> { 
                { ServiceError.ErrorDeletedDuringBackup, "An item could not be downloaded because it was deleted while the backup was running." } 
            };
            if (response.Result != ServiceResult.Success && knownErrors.ContainsKey(response.ErrorCode))
                return knownErrors[response.ErrorCode];

            return response.ErrorMessage;
        }

        /// <summary>
        /// These error codes are worth retrying in a smaller batch rather than reporting right
        /// away.
        /// </summary>
        private bool IsTransientIssue(ServiceResponse response)
        {
            return response.Result != ServiceResult.Success && (
                (int)response.ErrorCode == 0x17E // This recurring meeting was created before daylight saving time derule change date.
                || response.ErrorCode == ServiceError.ErrorNonExistentMailbox // The global address list (%1) could not be found.
                || (int)response.ErrorCode == 0x106 // Throttling policy violation - Not originally included but should be
                || (int)response.ErrorCode == 0x135 // Too Many Attachments in this item problem
            );
        }

        /// <summary>
        /// Mirrors BindToItems for attachment ids, with the same positional matching, throttling
        /// abort and retry split.
        /// </summary>
        private void LoadAttachments(EwsDownloadRequest request)
        {
            Dictionary<ServiceError, int> errorTypes = new Dictionary<ServiceError, int>();

            var response = new EwsDownloadResponse();
            logger_.LogDebug(String.Format("Loading {0} attachments: {1}", request.AttachmentIds.Count, String.Join(" ", request.AttachmentIds)));
            var responses = ewsClient_.GetAttachments(request.AttachmentIds.ToArray(), null, null);
            if (responses.Count > 0)
                attemptCount_ = maxAttemptCount_;

            List<string> attachmentsToRetry = new List<string>();

            for (int i = 0; i < responses.Count; i++)
            {
                GetAttachmentResponse attachmentResponse = responses[i];
                errorTypes.Increment(attachmentResponse.ErrorCode);
                if (attachmentResponse.Result != ServiceResult.Success)
                {
                    if (attachmentResponse.ErrorCode == ServiceError.ErrorServerBusy ||
                        (long)attachmentResponse.ErrorCode == 0x107 || // Throttling Policy violation Error
                        (long)attachmentResponse.ErrorCode == 0x1BE)   // There was a problem processing one or multiple requests.
                    {
                        logger_.LogInfo(String.Format("Got {0} responses: {1}.", response.AttachmentResponses.Count, String.Join(",", errorTypes)));
                        throw new BrametraServerBusyException("Unable to get attachments. There may be a permissions problem, or the mailbox is throttled.");
                    }
                }
                if (IsTransientIssue(attachmentResponse))
                {
                    if (request.AttachmentIds.Count > 1)
                    { // Download all other attachments in the list and present the item with transient issue for retry 
                        logger_.LogWarning(String.Format("Cannot load the attachment {0}: {1} - {2}",
                            request.AttachmentIds[i], attachmentResponse.ErrorCode, attachmentResponse.ErrorMessage));
                        attachmentsToRetry.Add(request.AttachmentIds[i]);
                    }
                    else
                    {  // File the error as it is for only item in a response
                        response.AttachmentResponses.Add(new EwsDownloadAttachmentResponse(request.AttachmentIds[i],
                            attachmentResponse.Attachment, FormatErrorMessage(attachmentResponse), attachmentResponse.ErrorCode));
                    }
                } else
                    response.AttachmentResponses.Add(new EwsDownloadAttachmentResponse(request.AttachmentIds[i],
                        attachmentResponse.Attachment, FormatErrorMessage(attachmentResponse), attachmentResponse.ErrorCode));
            }

            if (attachmentsToRetry.Count > 0)
                RequestAttachments(attachmentsToRetry);

            logger_.LogInfo(String.Format("Got {0} responses: {1}.", response.AttachmentResponses.Count, String.Join(",", errorTypes)));
            if (response.AttachmentResponses.Count > 0)
                downloadResponseQueue_.Put(response);
        }
    }
}
