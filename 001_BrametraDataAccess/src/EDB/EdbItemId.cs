namespace Brametra.DataAccess.EDB
{
    using System.Text;
	using Common;

    /// <summary>
    /// Item identifier made of the owning mailbox and an id string within it.
    /// </summary>
    internal class EdbItemId : BrametraItemId
	{
        private EdbMailbox mailbox_;
        private string id_;

        public EdbMailbox Mailbox { get { return mailbox_; } }
        public string Id { get { return id_; } }

        internal EdbItemId(EdbMailbox mailbox, string id)
        {
            mailbox_ = mailbox;
            id_ = id;
        }

        /// <summary>
        /// Gives text such as "Mailbox: &lt;mailbox&gt;; id: &lt;id&gt;"; throws if the mailbox is
        /// null.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Mailbox: ");
            sb.Append(mailbox_.ToString());
            sb.Append("; id: ");
            sb.Append(id_);

            return sb.ToString();
        }
    }
}
