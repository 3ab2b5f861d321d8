using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.EWS
{
    /// <summary>
    /// Mailbox identifier holding the SMTP address of the mailbox, which is also its text form.
    /// </summary>
    internal class EwsMailboxId : BrametraMailboxId
    {
        private string smtpAddress_;

        public string SmtpAddress
        {
            get
            {
                return smtpAddress_;
            }
        }

        public EwsMailboxId(string smtpAddress)
        {
            smtpAddress_ = smtpAddress;
        }

        public override string ToString()
        {
            return smtpAddress_;
        }
    }
}
