using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.CSV
{
    internal class CsvItemId : BrametraItemId
    {
        internal CsvItemId()
        {
        }
    }
}
