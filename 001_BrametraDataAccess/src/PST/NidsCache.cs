using System.Collections.Generic;

namespace Brametra.DataAccess.PST
{
    /// <summary>
    /// The item nids found for one folder and one search filter text. PstDataService reuses the
    /// list while both stay the same, so paging through a folder scans the file once.
    /// </summary>
    internal class NidsCache
    {
        private List<uint> nids_ = new List<uint>();

        public List<uint> Nids
        {
            get { return nids_; }
        }

        /// <summary>
        /// Folder whose items are cached; null while the cache is empty.
        /// </summary>
        public PstFolderId FolderId { get; set; }

        /// <summary>
        /// Search filter XML the nids were found with ("" for no filter).
        /// </summary>
        public string SearchFilter { get; set; }

        /// <summary>
        /// Forgets the nids together with the folder and filter they belong to, so the next lookup
        /// rescans the file.
        /// </summary>
        public void Clear()
        {
            nids_.Clear();
            FolderId = null;
            SearchFilter = null;
        }
    }
}
