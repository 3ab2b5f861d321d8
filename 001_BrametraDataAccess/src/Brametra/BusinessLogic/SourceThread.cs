using Brametra.DataAccess.Common;
using System.Threading;

namespace Brametra.BusinessLogic
{
	/// <summary>
	/// Worker loop that takes source requests from one queue and answers each on another, so the
	/// data service is used from this thread only.
	/// </summary>
	public class SourceThread
	{
		public SourceThread(BrametraLogger logger, BrametraDataService dataService,
			SynchronizedQueue<SourceRequest> requestQueue, SynchronizedQueue<SourceResponse> responseQueue)
		{
			_logger = logger;
			_dataService = dataService;
			_requestQueue = requestQueue;
			_responseQueue = responseQueue;
		}

		/// <summary>
		/// Only sets a flag; the loop notices it after the current request, or within the 200 ms
		/// idle sleep.
		/// </summary>
		internal void Stop()
		{
			_stop = true;
		}

		internal void Run()
		{
			// Do-while, so at least one request is processed even if Stop was called before Run.
			do
			{
				ProcessRequest();
			}
			while (!_stop);
		}

		private void ProcessRequest()
		{
			SourceRequest request = _requestQueue.Get();
			if (request == null)
			{
				// An empty queue returns null; sleeping avoids a busy spin while idle.
				Thread.Sleep(200);
				return;
			}

			// Request types not listed here are dropped without any response.
			if (request is SourceConnectRequest)
			{
				ProcessConnectRequest();
			}
			else if (request is SourceOpenRequest)
			{
				ProcessOpenRequest((SourceOpenRequest)request);
			}
			else if (request is SourceFindMailboxesRequest)
			{
				ProcessFindMailboxesRequest((SourceFindMailboxesRequest)request);
			}
			else if (request is SourceFindFoldersRequest)
			{
				ProcessFindFoldersRequest((SourceFindFoldersRequest)request);
			}
			else if (request is SourceFindItemsRequest)
			{
				ProcessFindItemsRequest((SourceFindItemsRequest)request);
			}
			else if (request is SourceBindToItemRequest)
			{
				ProcessBindToItemRequest((SourceBindToItemRequest)request);
			}
			else if (request is SourceBindToItemsRequest)
			{
				ProcessBindToItemsRequest((SourceBindToItemsRequest)request);
			}
			else if (request is SourceLoadAttachmentsRequest)
			{
				ProcessLoadAttachmentsRequest((SourceLoadAttachmentsRequest)request);
			}
		}

		/// <summary>
		/// Every handler answers exactly once, with either the result or the caught exception, so
		/// the waiting side never blocks on a failed call.
		/// </summary>
		private void ProcessConnectRequest()
		{
			try
			{
				_dataService.Connect();
				_responseQueue.Put(new SourceConnectResponse());
			}
			catch (System.Exception ex)
			{
				_responseQueue.Put(new SourceConnectResponse(ex));
			}
		}

		private void ProcessFindMailboxesRequest(SourceFindMailboxesRequest request)
		{
			try
			{
				var findResults = _dataService.FindMailboxes(request.UserMailboxes);
				_responseQueue.Put(new SourceFindMailboxesResponse(findResults));
			}
			catch (System.Exception ex)
			{
				_responseQueue.Put(new SourceFindMailboxesResponse(ex));
			}
		}

		private void ProcessOpenRequest(SourceOpenRequest request)
		{
			try
			{
				_dataService.Open();
				_responseQueue.Put(new SourceOpenResponse());
			}
			catch (System.Exception ex)
			{
				_responseQueue.Put(new SourceOpenResponse(ex));
			}
		}

		private void ProcessFindFoldersRequest(SourceFindFoldersRequest request)
		{
			try
			{
				var findResults = _dataService.FindFolders(request.FolderId, request.FolderView);
				_responseQueue.Put(new SourceFindFoldersResponse(findResults));
			}
			catch (System.Exception ex)
			{
				_responseQueue.Put(new SourceFindFoldersResponse(ex));
			}
		}

		private void ProcessFindItemsRequest(SourceFindItemsRequest request)
		{
			try
			{
				BrametraFindItemsResults<BrametraItem> findResults = _dataService.FindItems(request.FolderId, request.ItemView);
				_responseQueue.Put(new SourceFindItemsResponse(findResults));
			}
			catch (System.Exception ex)
			{
				_responseQueue.Put(new SourceFindItemsResponse(ex));
			}
		}

		private void ProcessBindToItemRequest(SourceBindToItemRequest request)
		{
			try
			{
				BrametraItem item = _dataService.BindToItem(request.Item, request.PropertySet);
				_responseQueue.Put(new SourceBindToItemResponse(item));
			}
			catch (System.Exception ex)
			{
				// On failure this answers with the single-item bind response type,
				// SourceBindToItemResponse.
				_responseQueue.Put(new SourceBindToItemResponse(ex));
			}
		}

		private void ProcessBindToItemsRequest(SourceBindToItemsRequest request)
		{
			try
			{
				var items = _dataService.BindToItems(request.Items, request.PropertySet);
				_responseQueue.Put(new SourceBindToItemsResponse(items));
			}
			catch (System.Exception ex)
			{
				_responseQueue.Put(new SourceBindToItemsResponse(ex));
			}
		}

		private void ProcessLoadAttachmentsRequest(SourceLoadAttachmentsRequest request)
		{
			try
			{
				_dataService.LoadAttachments(request.Items, request.FailedItems);
				_responseQueue.Put(new SourceLoadAttachmentsResponse());
			}
			catch (System.Exception ex)
			{
				_responseQueue.Put(new SourceLoadAttachmentsResponse(ex));
			}
		}

		private BrametraDataService _dataService;
		private BrametraLogger _logger;
		private bool _stop;
		private SynchronizedQueue<SourceRequest> _requestQueue;
		private SynchronizedQueue<SourceResponse> _responseQueue;
	}
}
