/*
 * Message types passed between the examiner and the source thread. Each request carries the
 * arguments of one source operation. Each response carries either its result or the exception
 * raised: the exception constructors leave the payload null, and the payload constructors set
 * Error to null.
 */
using Brametra.DataAccess.Common;
using System.Collections.Generic;

namespace Brametra.BusinessLogic
{
	/// <summary>
	/// Single-item form: the constructor's items argument is one item, stored in Item.
	/// </summary>
	internal class SourceBindToItemRequest : SourceRequest
	{
		public BrametraItem Item { get; set; }
		public BrametraPropertySet PropertySet { get; set; }

		public SourceBindToItemRequest(
			BrametraItem items, 
			BrametraPropertySet propertySet)
		{
			Item = items;
			PropertySet = propertySet;
		}
	}
	internal class SourceBindToItemResponse : SourceResponse
	{
		public BrametraItem Item { get; set; }

		public SourceBindToItemResponse(System.Exception ex)
			: base(ex)
		{
			Item = null;
		}

		public SourceBindToItemResponse(BrametraItem item)
			: base(null)
		{
			Item = item;
		}
	}

	internal class SourceFindItemsRequest : SourceRequest
	{
		public BrametraFolderId FolderId { get; set; }
		public BrametraItemView ItemView { get; set; }

		public SourceFindItemsRequest(BrametraFolderId parentFolderId,
			BrametraItemView view)
		{
			FolderId = parentFolderId;
			ItemView = view;
		}
	}

	internal class SourceFindItemsResponse : SourceResponse
	{
		public BrametraFindItemsResults<BrametraItem> Results { get; set; }
		
		public SourceFindItemsResponse(System.Exception ex)
			: base(ex)
		{
			Results = null;
		}

		public SourceFindItemsResponse(BrametraFindItemsResults<BrametraItem> results)
			: base(null)
		{
			Results = results;
		}
	}

	/// <summary>
	/// FailedItems is the caller's set itself; AnalyzeItems passes the same set for every batch of
	/// a folder.
	/// </summary>
	internal class SourceLoadAttachmentsRequest : SourceRequest
	{
		public List<BrametraItem> Items { get; set; }
		public HashSet<BrametraItem> FailedItems { get; set; }

		public SourceLoadAttachmentsRequest(
			List<BrametraItem> items,
			HashSet<BrametraItem> failedItems)
		{
			Items = items;
			FailedItems = failedItems;
		}
	}

	internal class SourceBindToItemsRequest : SourceRequest
	{
		/// <summary>
		/// Accepts any sequence of items; AnalyzeItems passes its batch list and clears that list
		/// only after the response has arrived.
		/// </summary>
		public IEnumerable<BrametraItem> Items { get; set; }
		public BrametraPropertySet PropertySet { get; set; }

		public SourceBindToItemsRequest(
			IEnumerable<BrametraItem> items,
			BrametraPropertySet propertySet)
		{
			Items = items;
			PropertySet = propertySet;
		}
	}

	/// <summary>
	/// Has no payload; success is a null Error.
	/// </summary>
	internal class SourceLoadAttachmentsResponse : SourceResponse
	{
		public SourceLoadAttachmentsResponse(System.Exception ex = null)
			: base(ex)
		{
		}
	}

	internal class SourceFindFoldersRequest : SourceRequest
	{
		public BrametraFolderId FolderId { get; set; }
		/// <summary>
		/// Holds the caller's view object; BuildSourceFolderTree advances its Offset after each
		/// response, so one object serves every page.
		/// </summary>
		public BrametraFolderView FolderView { get; set; }

		public SourceFindFoldersRequest(
			BrametraFolderId parentFolderId,
			BrametraFolderView view)
		{
			FolderId = parentFolderId;
			FolderView = view;
		}
	}

	internal class SourceBindToItemsResponse : SourceResponse
	{
		public List<BrametraItem> Items { get; set; }

		public SourceBindToItemsResponse(System.Exception ex)
			: base(ex)
		{
			Items = null;
		}

		public SourceBindToItemsResponse(List<BrametraItem> items)
			: base(null)
		{
			Items = items;
		}
	}

	internal class SourceFindFoldersResponse : SourceResponse
	{
		public BrametraFindFoldersResults Results { get; set; }

		public SourceFindFoldersResponse(System.Exception ex)
			: base(ex)
		{
			Results = null;
		}

		public SourceFindFoldersResponse(BrametraFindFoldersResults results)
			: base(null)
		{
			Results = results;
		}
	}

	internal class SourceOpenResponse : SourceResponse
	{
		public SourceOpenResponse(System.Exception ex = null)
			: base(ex)
		{
		}
	}

	internal class SourceOpenRequest : SourceRequest
	{
		public SourceOpenRequest()
			: base()
		{
		}

	}

	internal class SourceFindMailboxesResponse : SourceResponse
	{
		public BrametraFindMailboxesResults Results { get; set; }

		public SourceFindMailboxesResponse(System.Exception ex)
			: base(ex)
		{
			Results = null;
		}

		public SourceFindMailboxesResponse(BrametraFindMailboxesResults results)
			: base(null)
		{
			Results = results;
		}
	}
	internal class SourceFindMailboxesRequest : SourceRequest
	{
		public IEnumerable<UserMailbox> UserMailboxes { get; set; }

		public SourceFindMailboxesRequest(IEnumerable<UserMailbox> userMailboxes = null)
			: base()
		{
			UserMailboxes = userMailboxes;
		}
	}

	internal class SourceConnectRequest : SourceRequest
	{
		public SourceConnectRequest()
			: base()
		{
		}
	}

	internal class SourceConnectResponse : SourceResponse
	{
		public SourceConnectResponse(System.Exception ex = null)
			: base(ex)
		{
		}
	}

	/// <summary>
	/// Base for all responses; Error is null when the operation produced a result.
	/// </summary>
	public class SourceResponse
	{
		public System.Exception Error { get; set; }

		public SourceResponse(System.Exception ex)
		{
			Error = ex;
		}
	}

	/// <summary>
	/// Base for all requests; it carries no data, so argument-free requests such as
	/// SourceOpenRequest and SourceConnectRequest are told apart only by their type.
	/// </summary>
	public class SourceRequest
	{

		public SourceRequest()
		{
		}
	}


}
