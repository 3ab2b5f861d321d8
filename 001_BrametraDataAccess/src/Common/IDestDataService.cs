using System.Collections.Generic;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// A destination that keeps items deleted on the source in a Historical Items folder instead
    /// of deleting them.
    /// </summary>
    public interface IDestDataService
    {
        void MoveItemsToHistoricalItems(List<BrametraPropertyBag> currentProcessingFolderList, IEnumerable<BrametraItemId> itemsIds);
    }
}
