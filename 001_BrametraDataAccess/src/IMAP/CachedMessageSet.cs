using Chilkat;
namespace Brametra.DataAccess.IMAP
{
    /// <summary>
    /// Holds a mailbox, its search criteria and the message set they returned; Clear empties all
    /// three together.
    /// </summary>
    internal class CachedMessageSet
    {
        public string MailboxName
        {
            get; set;
        }
        public string SearchCriteria
        {
            get; set;
        }
        public MessageSet MessageSet
        {
            get; set;
        }

        public void Clear()
        {
            MailboxName = null;
            SearchCriteria = null;
            MessageSet = null;
        }
    }
}
