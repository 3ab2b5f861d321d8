using System.Collections;
using System.Collections.Generic;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// One page of a FindFolders search: the folders found, the total and where the next page
    /// starts.
    /// </summary>
    public class BrametraFindFoldersResults : IEnumerable<BrametraFolder>
    {
        private List<BrametraFolder> folders_ = new List<BrametraFolder>();

        public BrametraFindFoldersResults()
        {
        }

        public int TotalCount { get; set; }

        /// <summary>
        /// Null when there is no further page.
        /// </summary>
        public int? NextPageOffset { get; set; }

        public bool MoreAvailable { get; set; }

        public List<BrametraFolder> Folders
        {
            get
            {
                return folders_;
            }
        }

        public IEnumerator<BrametraFolder> GetEnumerator()
        {
            return folders_.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return folders_.GetEnumerator();
        }
    }
}
