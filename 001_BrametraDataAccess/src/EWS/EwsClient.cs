using Brametra.DataAccess.Common;
using Microsoft.Exchange.WebServices.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Xml;

namespace Brametra.DataAccess.EWS
{
    internal class EwsClient
    {
        private ExchangeService _service = null;
        private EwsConfig _ewsConfig = null;
        private BrametraLogger _logger = null;

        internal ExchangeService ExchangeService { get { return _service; } }
        public ExchangeVersion RequestedServerVersion { get { return _service.RequestedServerVersion; } }

        internal EwsClient(EwsConfig ewsConfig, BrametraLogger logger)
        {
            _ewsConfig = ewsConfig;
            _logger = logger;
        }

        #region Internals

        /// <summary>
        /// Builds the service only on the first call; later calls reuse it. Always returns true,
        /// because failures surface as exceptions.
        /// </summary>
        internal Boolean Connect()
        {
            if (_service == null)
            {
                _service = CreateExchangeService();

                try { UpdateCredentials(); }
                catch (Exception ex) { ThrowBrametraException(ex); }
            }

            return true;
        }

        /// <summary>
        /// Runs func once. On a 401 while an OAuth token is in use, it refreshes the token and runs
        /// func a second time. A failure on the retry propagates to the caller, so there is never
        /// more than one refresh per call.
        /// </summary>
        private T CatchOAuth2AuthenticationException<T>(Func<T> func)
        {
            T result;

            try { result = func(); }
            catch (ServiceRequestException srEx)
            {
                if (IsOAuth2AuthenticationException(srEx))
                {
                    _logger.LogInfo("Updating tokens...");

                    _ewsConfig.ewsOAuth2Credentials.UpdateAccessToken(new Office365Auth(_logger, _ewsConfig.AppID,
                        _ewsConfig.ewsOAuth2Credentials.ClientId, _ewsConfig.ewsOAuth2Credentials.ClientSecret));

                    _logger.LogInfo("Tokens have been updated.");

                    // The credentials object holds the old token string, so it has to be rebuilt
                    // before the retry or the retry would send the stale token.
                    UpdateCredentials();
                    result = func();
                }
                else
                {
                    throw;
                }
            }

            return result;
        }

        /// <summary>
        /// Same single retry as the generic overload, for calls that return nothing.
        /// </summary>
        private void CatchOAuth2AuthenticationException(Action func)
        {
            try { func(); }
            catch (ServiceRequestException srEx)
            {
                if (IsOAuth2AuthenticationException(srEx))
                {
                    _logger.LogInfo("Updating tokens...");

                    _ewsConfig.ewsOAuth2Credentials.UpdateAccessToken(new Office365Auth(_logger, _ewsConfig.AppID,
                        _ewsConfig.ewsOAuth2Credentials.ClientId, _ewsConfig.ewsOAuth2Credentials.ClientSecret));

                    _logger.LogInfo("Tokens have been updated.");

                    UpdateCredentials();
                    func();
                }
                else
                {
                    throw;
                }
            }
        }

        private ExchangeService CreateExchangeService()
        {
            InitSecurity();

            // Enum.Parse throws ArgumentException unless Version names an ExchangeVersion member.
            // Times are requested in UTC.
            var exchangeService = new ExchangeService((ExchangeVersion)Enum.Parse(typeof(ExchangeVersion), _ewsConfig.Version),
                TimeZoneInfo.FindSystemTimeZoneById("UTC"));

            if (!string.IsNullOrEmpty(_ewsConfig.SessionLogPath))
            {
                exchangeService.TraceListener = new EwsTraceListener(_ewsConfig.SessionLogPath, _ewsConfig.TraceFileLock);
                exchangeService.TraceFlags = TraceFlags.All;
                exchangeService.TraceEnabled = true;
            }

            // Timeout is configured in seconds but EWS takes milliseconds, so 30 becomes 30000.
            exchangeService.Timeout = _ewsConfig.Timeout * 1000;
            exchangeService.Url = new Uri(_ewsConfig.Url);

            if (_ewsConfig.HTTPProxy != null && _ewsConfig.HTTPProxy.UseProxy)
            {
                exchangeService.WebProxy = new WebProxy(_ewsConfig.HTTPProxy.Host, _ewsConfig.HTTPProxy.Port);

                if (!string.IsNullOrEmpty(_ewsConfig.HTTPProxy.Username))
                    exchangeService.WebProxy.Credentials = new NetworkCredential(_ewsConfig.HTTPProxy.Username, _ewsConfig.HTTPProxy.Password);
            }

            return exchangeService;
        }

        private void UpdateCredentials()
        {
            // An empty Username leaves the service's credentials unset. A username with an empty
            // password selects the OAuth token. Otherwise username, password and domain are used.
            if (!string.IsNullOrEmpty(_ewsConfig.Username))
            {
                if (string.IsNullOrEmpty(_ewsConfig.Password))
                    _service.Credentials = new OAuthCredentials(_ewsConfig.ewsOAuth2Credentials.AccessToken);
                else
                    _service.Credentials = new WebCredentials(_ewsConfig.Username, _ewsConfig.Password, _ewsConfig.Domain);
            }
        }

        private void InitSecurity()
        {
            if (_ewsConfig.TrustAnyCertificate)
            {
                // Only the host is compared, so any port or path on the configured server is
                // covered.
                var trustedHost = new Uri(_ewsConfig.Url).Host;
                var previousCallback = ServicePointManager.ServerCertificateValidationCallback;
                // This callback is process-wide, so it applies to every HTTPS request in the
                // process, not only this service's requests. The previous callback is captured so
                // other hosts keep their earlier validation.
                ServicePointManager.ServerCertificateValidationCallback =
                    new RemoteCertificateValidationCallback
                    ((obj, certificate, chain, errors) =>
                    {
                        // Senders that are not HttpWebRequest, or that target another host, fall
                        // through to the previous callback. Without one, they pass only when there
                        // are no SSL policy errors.
                        var request = obj as HttpWebRequest;
                        if (request != null && string.Equals(request.RequestUri.Host, trustedHost, StringComparison.OrdinalIgnoreCase))
                            return true;
                        return previousCallback != null ? previousCallback(obj, certificate, chain, errors) : errors == SslPolicyErrors.None;
                    });
            }
        }

        /// <summary>
        /// Maps any failure to a Brametra exception and always throws. Each Check method throws on
        /// its first match, so order decides the result. Authentication and certificate checks must
        /// run before CheckIsConnectionException, which matches any WebException in the chain and
        /// any "ssl" in the message.
        /// </summary>
        internal void ThrowBrametraException(Exception ex, bool logError = true)
        {
            if (logError) _logger.LogError(ex);

            // Exceptions that are already translated pass through without being wrapped again.
            if (ex is BrametraException) throw ex;

            CheckIsInvalidUsernameOrPasswordException(ex);
            CheckIfProcessingFolderException(ex);
            CheckIsServerBusyException(ex);
            CheckIsCertificateInvalidException(ex);
            CheckIsConnectionException(ex);

            // Unlike the Check methods, this looks only at the outer exception, not its inner
            // chain.
            ServiceResponseException serviceResponseException = ex as ServiceResponseException;
            if (serviceResponseException != null && serviceResponseException.ErrorCode == ServiceError.ErrorMessageSizeExceeded)
                throw new BrametraMessageSizeExceededException("");

            throw new BrametraException("", ex);
        }

        private void CheckIfProcessingFolderException(Exception ex)
        {
            if (ex is ServiceResponseException)
            {
                ServiceResponseException serviceResponseException = ex as ServiceResponseException;
                if (serviceResponseException != null)
                    if (serviceResponseException.ErrorCode == ServiceError.ErrorSearchFolderNotInitialized)
                        throw new BrametraProcessingFolderException(ex);
            }
        }

        /// <summary>
        /// Only applies when an access token is configured. Otherwise a 401 means bad username or
        /// password and must not trigger a refresh. The 401 is detected by searching the message
        /// text for "401".
        /// </summary>
        private bool IsOAuth2AuthenticationException(Exception ex)
        {
            if (string.IsNullOrEmpty(_ewsConfig.ewsOAuth2Credentials.AccessToken)) return false;

            if (ex is ServiceRequestException)
                if (ex.Message.Contains(Convert.ToInt32(HttpStatusCode.Unauthorized).ToString()))
                    return true;

            return false;
        }

        /// <summary>
        /// Walks the whole inner-exception chain for a ServiceRequestException mentioning 401. The
        /// thrown exception carries the outer exception's message or instance, not the inner one's.
        /// </summary>
        public void CheckIsInvalidUsernameOrPasswordException(Exception ex)
        {
            Exception e = ex;

            while (e != null)
            {
                if (e is ServiceRequestException)
                {
                    if (e.Message.Contains(Convert.ToInt32(HttpStatusCode.Unauthorized).ToString()))
                    {
                        // With an OAuth token configured, a 401 that survived the refresh retry is
                        // reported as an authentication failure, not as bad credentials.
                        if (!string.IsNullOrEmpty(_ewsConfig.ewsOAuth2Credentials.AccessToken))
                            throw new BrametraAuthenticationException(ex.Message);
                        else
                            throw new BrametraInvalidUsernameOrPasswordException("Invalid username or password.", ex);
                    }
                }

                e = e.InnerException;
            }
        }

        /// <summary>
        /// Maps throttling and temporary store or mailbox states, found anywhere in the chain, to
        /// one server-busy exception.
        /// </summary>
        private void CheckIsServerBusyException(Exception ex)
        {
            Exception e = ex;

            while (e != null)
            {
                if (e is ServerBusyException)
                    throw new BrametraServerBusyException(ex);
                else if (e is ServiceResponseException)
                {
                    var serviceResponseException = e as ServiceResponseException;

                    if (serviceResponseException != null)
                    {
                        if (serviceResponseException.Response.ErrorCode == ServiceError.ErrorServerBusy ||
                            serviceResponseException.Response.ErrorCode == ServiceError.ErrorMailboxStoreUnavailable ||
                            serviceResponseException.Response.ErrorCode == ServiceError.ErrorMailboxMoveInProgress ||
                            serviceResponseException.Response.ErrorCode == ServiceError.ErrorConnectionFailed)
                        {
                            throw new BrametraServerBusyException(ex);
                        }
                    }
                }

                e = e.InnerException;
            }
        }

        private void CheckIsConnectionException(Exception ex)
        {
            Exception e = ex;

            while (e != null)
            {
                if (e is WebException || e is SocketException || e is XmlException)
                {
                    throw new BrametraConnectionException(ex);
                }
                else
                {
                    // A Win32Exception is only logged for diagnosis. The walk continues, so it
                    // does not by itself make this a connection error.
                    if (e is Win32Exception)
                    {
                        var win32Exception = e as Win32Exception;

                        if (win32Exception != null)
                        {
                            _logger.LogInfo(string.Format("Exception: {0}; ErrorCode: {1}, NativeErrorCode: {2}",
                                win32Exception.ToString(), win32Exception.ErrorCode, win32Exception.NativeErrorCode));
                        }
                    }
                }

                e = e.InnerException;
            }

            // A handshake or truncated-stream failure can arrive as a bare ServiceRequestException
            // without a WebException inside. Only its message text identifies it, compared in
            // lower case.
            if (ex is ServiceRequestException)
            {
                string temp = ex.Message.ToLower();
                if (temp.Contains("decrypt") || temp.Contains("ssl") || temp.Contains("tls") || temp.Contains("unexpected eof") || temp.Contains("0 bytes"))
                {
                    throw new BrametraConnectionException(ex);
                }
            }
        }

        /// <summary>
        /// The outer message check is case-sensitive. Inside it, the exception counts as a
        /// certificate failure only when an AuthenticationException in the chain was raised from
        /// TlsStream.EndWrite.
        /// </summary>
        private void CheckIsCertificateInvalidException(Exception ex)
        {
            if (ex.Message.Contains("SSL") || ex.Message.Contains("TSL"))
            {
                Exception e = ex;

                while (e != null)
                {
                    if (e is AuthenticationException && e.StackTrace.Contains("System.Net.TlsStream.EndWrite(IAsyncResult asyncResult)"))
                        throw new BrametraCertificatIsInvalidException("The remote certificate is invalid according to the validation procedure.", e);

                    e = e.InnerException;
                }
            }
        }

        #endregion

        #region Proxy Overrides

        internal ChangeCollection<FolderChange> SyncFolderHierarchy(FolderId folderId, PropertySet idOnly, string cSyncState)
        {
            try { return CatchOAuth2AuthenticationException(() => { return _service.SyncFolderHierarchy(folderId, idOnly, cSyncState); }); }
            catch (Exception ex) { ThrowBrametraException(ex); }
            // Never reached, because ThrowBrametraException always throws. C# still requires a
            // return here since that is not visible from the signature.
            return null;
        }

        /// <summary>
        /// With logError false, the failure is still translated and thrown but not logged.
        /// </summary>
        internal Folder BindFolder(FolderId folderId, bool logError = true)
        {
            try { return CatchOAuth2AuthenticationException(() => { return Folder.Bind(_service, folderId); }); }
            catch (Exception ex) { ThrowBrametraException(ex, logError); }
            return null;
        }

        internal Folder BindFolder(WellKnownFolderName? wellKnownFolderName)
        {
            try { return CatchOAuth2AuthenticationException(() => { return Folder.Bind(_service, wellKnownFolderName.HasValue ? new FolderId(wellKnownFolderName.Value) : null); }); }
            catch (Exception ex) { ThrowBrametraException(ex); }
            return null;
        }

        internal Folder BindFolder(string uniqueId)
        {
            try { return CatchOAuth2AuthenticationException(() => { return Folder.Bind(_service, uniqueId); }); }
            catch (Exception ex) { ThrowBrametraException(ex); }
            return null;
        }

        internal FindFoldersResults FindFolders(FolderId folderId, SearchFilter sf, FolderView fv)
        {
            try { return CatchOAuth2AuthenticationException(() => { return _service.FindFolders(folderId, sf, fv); }); }
            catch (Exception ex) { ThrowBrametraException(ex); }
            return null;
        }

        internal FindFoldersResults FindFolders(FolderId folderId, FolderView view)
        {
            try { return CatchOAuth2AuthenticationException(() => { return _service.FindFolders(folderId, view); }); }
            catch (Exception ex)
            {
                // Checked before ThrowBrametraException so that an uninitialized search folder is
                // thrown before ThrowBrametraException logs anything.
                CheckIfProcessingFolderException(ex);
                ThrowBrametraException(ex);
            } 
            return null;
        }

        internal FindItemsResults<Item> FindItems(FolderId folderId, string queryString, ItemView itemView)
        {
            try { return CatchOAuth2AuthenticationException(() => { return _service.FindItems(folderId, queryString, itemView); }); }
            catch (Exception ex)
            {
                CheckIfProcessingFolderException(ex);
                ThrowBrametraException(ex);
            }
            return null;
        }

        internal FindItemsResults<Item> FindItems(FolderId folderId, SearchFilter searchFilter, ItemView itemView)
        {
            try { return CatchOAuth2AuthenticationException(() => { return _service.FindItems(folderId, searchFilter, itemView); }); }
            catch (Exception ex)
            {
                CheckIfProcessingFolderException(ex);
                ThrowBrametraException(ex);
            }
            return null;
        }

        internal FindItemsResults<Item> FindItems(FolderId folderId, ItemView itemView)
        {
            try { return CatchOAuth2AuthenticationException(() => { return _service.FindItems(folderId, itemView); }); }
            catch (Exception ex)
            {
                CheckIfProcessingFolderException(ex);
                ThrowBrametraException(ex);
            }
            return null;
        }
       
        internal ServiceResponseCollection<GetFolderResponse> BindToFolders(FolderId[] folderIds, PropertySet propertySet)
        {
            try { return CatchOAuth2AuthenticationException(() => { return _service.BindToFolders(folderIds, propertySet); }); }
            catch (Exception ex) { ThrowBrametraException(ex); }
            return null;
        }

        internal ServiceResponseCollection<GetItemResponse> BindToItems(IEnumerable<ItemId> itemIds, PropertySet propertySet)
        {
            try { return CatchOAuth2AuthenticationException(() => { return _service.BindToItems(itemIds, propertySet); }); }
            catch (Exception ex) { ThrowBrametraException(ex); }
            return null;
        }

        internal ServiceResponseCollection<ServiceResponse> CreateItems(List<Item> items, FolderId folderId, MessageDisposition messageDisposition, SendInvitationsMode sendInvitationsMode)
        {
            try { return CatchOAuth2AuthenticationException(() => { return _service.CreateItems(items, folderId, messageDisposition, sendInvitationsMode); }); }
            catch (Exception ex) { ThrowBrametraException(ex); }
            return null;
        }

        internal ServiceResponseCollection<ServiceResponse> DeleteItems(IEnumerable<ItemId> itemIds, DeleteMode deleteMode,
            SendCancellationsMode sendCancellationsMode, AffectedTaskOccurrence affectedTaskOccurrence)
            {
                try { return CatchOAuth2AuthenticationException(() => { return _service.DeleteItems(itemIds, deleteMode, sendCancellationsMode, affectedTaskOccurrence); }); }
                catch (Exception ex) { ThrowBrametraException(ex); }
                return null;
            }

        internal ServiceResponseCollection<MoveCopyItemResponse> MoveItems(ItemId[] itemIds, FolderId folderId)
        {
            try { return CatchOAuth2AuthenticationException(() => { return _service.MoveItems(itemIds, folderId); }); }
            catch (Exception ex) { ThrowBrametraException(ex); }
            return null;
        }

        internal ServiceResponseCollection<GetAttachmentResponse> GetAttachments(string[] attachmentIds, BodyType? bodyType, 
            IEnumerable<PropertyDefinitionBase> additionalProperties)
        {
            try { return CatchOAuth2AuthenticationException(() => { return _service.GetAttachments(attachmentIds, bodyType, additionalProperties); }); }
            catch (Exception ex) { ThrowBrametraException(ex); }
            return null;
        }

        internal GetSearchableMailboxesResponse GetSearchableMailboxes(String searchFilter, Boolean expandGroupMembership)
        {
            try { return CatchOAuth2AuthenticationException(() => { return _service.GetSearchableMailboxes(searchFilter, expandGroupMembership); }); }
            catch (Exception ex) { ThrowBrametraException(ex); }
            return null;
        }

        internal void SaveItem(Item item)
        {
            try { CatchOAuth2AuthenticationException(() => { item.Save(); }); }
            catch (Exception ex) { ThrowBrametraException(ex); }
        }

        internal void SaveItem(Item item, FolderId folderId)
        {
            try { CatchOAuth2AuthenticationException(() => { item.Save(folderId); }); }
            catch (Exception ex) { ThrowBrametraException(ex); }
        }

        internal void DeleteItem(Item item, DeleteMode deleteMode)
        {
            try { CatchOAuth2AuthenticationException(() => { item.Delete(deleteMode); }); }
            catch (Exception ex) { ThrowBrametraException(ex); }
        }

        internal void MoveItem(Item item, FolderId folderId)
        {
            // The lambda returns a value, so it binds to the generic overload. The moved item it
            // returns is discarded.
            try { CatchOAuth2AuthenticationException(() => { return item.Move(folderId); }); }
            catch (Exception ex) { ThrowBrametraException(ex); }
        }

        public void SaveAppointment(Appointment appointment, SendInvitationsMode sendInvitationsMode)
        {
            try { CatchOAuth2AuthenticationException(() => { appointment.Save(sendInvitationsMode); }); }
            catch (Exception ex) { ThrowBrametraException(ex); }
        }

        public void SaveAppointment(Appointment appointment, FolderId destinationFolderId,
            SendInvitationsMode sendInvitationsMode)
        {
            try { CatchOAuth2AuthenticationException(() => { appointment.Save(destinationFolderId, sendInvitationsMode); }); }
            catch (Exception ex) { ThrowBrametraException(ex); }
        }
        #endregion
    }

    /// <summary>
    /// Result for one attachment id. ErrorCode and ErrorMessage carry the service error when one
    /// was reported.
    /// </summary>
    class EwsDownloadAttachmentResponse
    {
        public Attachment Attachment { get; set; }
        public ServiceError? ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public string AttachmentId { get; set; }

        public EwsDownloadAttachmentResponse(string attachmentId, Attachment attachment, string errorMessage, ServiceError? errorCode)
        {
            AttachmentId = attachmentId;
            Attachment = attachment;
            ErrorMessage = errorMessage;
            ErrorCode = errorCode;
        }
    }

    /// <summary>
    /// Built with either item ids plus a property set, or attachment ids. The other members stay
    /// null. Attempt starts at 0.
    /// </summary>
    class EwsDownloadRequest
    {
        public List<ItemId> ItemIds { get; set; }
        public PropertySet PropertySet { get; set; }
        public List<string> AttachmentIds { get; set; }
        public int Attempt { get; set; }

        public EwsDownloadRequest(List<ItemId> itemIds, PropertySet propertySet)
        {
            ItemIds = itemIds;
            PropertySet = propertySet;
        }

        public EwsDownloadRequest(List<string> attachmentIds)
        {
            AttachmentIds = attachmentIds;
        }
    }

    /// <summary>
    /// Result for one item id. ErrorCode and ErrorMessage carry the service error when one was
    /// reported.
    /// </summary>
    class EwsDownloadItemResponse
    {
        public Item Item { get; set; }
        public ItemId ItemId { get; set; }
        public ServiceError? ErrorCode { get; set; }
        public string ErrorMessage { get; set; }

        public EwsDownloadItemResponse(ItemId itemId, Item item, string errorMessage, ServiceError? errorCode)
        {
            ItemId = itemId;
            Item = item;
            ErrorMessage = errorMessage;
            ErrorCode = errorCode;
        }
    }

    class EwsDownloadResponse
    {
        public List<EwsDownloadItemResponse> ItemResponses { get; private set; }
        public List<EwsDownloadAttachmentResponse> AttachmentResponses { get; private set; }

        /// <summary>
        /// Both lists start empty and cannot be replaced from outside, so callers can add to them
        /// without null checks.
        /// </summary>
        public EwsDownloadResponse()
        {
            ItemResponses = new List<EwsDownloadItemResponse>();
            AttachmentResponses = new List<EwsDownloadAttachmentResponse>();
        }
    }
}
