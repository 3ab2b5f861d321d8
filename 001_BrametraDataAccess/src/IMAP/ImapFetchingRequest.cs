using System.Collections.Generic;

namespace Brametra.DataAccess.IMAP
{
    /// <summary>
    /// AttemptCount starts at zero; the constructor takes the list as given.
    /// </summary>
    internal class ImapFetchingRequest
    {
        public ImapFolderId FolderId { get; set; }
        public List<ImapItemId> ItemIds { get; set; }
        public int AttemptCount { get; set; }


        public ImapFetchingRequest(ImapFolderId folderId, List<ImapItemId> itemIds)
        {
            FolderId = folderId;
            ItemIds = itemIds;
            AttemptCount = 0;
        }
    }
}
