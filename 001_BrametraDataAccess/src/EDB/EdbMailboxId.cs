namespace Brametra.DataAccess.EDB
{
    using Common;

    /// <summary>
    /// Mailbox identifier holding only an id string, which is also its text form.
    /// </summary>
    internal class EdbMailboxId : BrametraMailboxId
    {
        private string id_;

        public string Id { get { return id_; } }

        public EdbMailboxId(string id)
        {
            id_ = id;
        }

        public override string ToString()
        {
            return id_;
        }
    }
}
