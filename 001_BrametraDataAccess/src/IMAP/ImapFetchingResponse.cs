using System;

namespace Brametra.DataAccess.IMAP
{
    /// <summary>
    /// Holds either the fetched item or the exception that stopped it.
    /// </summary>
    internal class ImapFetchingResponse
    {
        public ImapItem Item { get; set; }
        public Exception Exception { get; set; }


        public ImapFetchingResponse(ImapItem item, Exception exception = null)
        {
            Item = item;
            Exception = exception;
        }
    }
}
