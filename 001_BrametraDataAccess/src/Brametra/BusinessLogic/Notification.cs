using Brametra.DataAccess.Common;

namespace Brametra.BusinessLogic
{
    /// <summary>
    /// One message of a run or mailbox result, with its severity.
    /// </summary>
    public class Notification
    {
        public MailboxResultStatus Status
        {
            get;
            private set;
        }

        public string Message
        {
            get;
            private set;
        }

        public Notification(MailboxResultStatus status, string message)
        {
            Status = status;
            Message = message;
        }
    }
}
