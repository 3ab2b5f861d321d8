using System.Collections;
using System.Collections.Generic;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// One page of a FindItems search: the items found, the total in the folder and where the next
    /// page starts.
    /// </summary>
    public class BrametraFindItemsResults<TItem> : IEnumerable<TItem>
        where TItem : BrametraItem
    {
        private List<TItem> items_ = new List<TItem>();

        public BrametraFindItemsResults()
        {
        }

        public int TotalCount { get; set; }

        /// <summary>
        /// Null when there is no further page.
        /// </summary>
        public int? NextPageOffset { get; set; }

        public bool MoreAvailable { get; set; }

        public List<TItem> Items
        {
            get
            {
                return items_;
            }
        }

        public IEnumerator<TItem> GetEnumerator()
        {
            return items_.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items_.GetEnumerator();
        }
    }
}
