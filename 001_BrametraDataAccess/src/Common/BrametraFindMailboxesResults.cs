using System.Collections.ObjectModel;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// One page of a FindMailboxes search. Mailboxes is created with the object, so an object
    /// initializer can add to it.
    /// </summary>
    public class BrametraFindMailboxesResults
    {
        private Collection<BrametraMailbox> mailboxes_ = new Collection<BrametraMailbox>();

        public BrametraFindMailboxesResults()
        {
        }

        public int TotalCount { get; set; }

        /// <summary>
        /// Null when there is no further page.
        /// </summary>
        public int? NextPageOffset { get; set; }

        public bool MoreAvailable { get; set; }

        public Collection<BrametraMailbox> Mailboxes
        {
            get
            {
                return mailboxes_;
            }
        }
    }
}
