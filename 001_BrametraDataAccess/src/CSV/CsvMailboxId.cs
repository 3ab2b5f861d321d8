using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.CSV
{
    /// <summary>
    /// Has no fields, so instances carry no identifying data.
    /// </summary>
    internal class CsvMailboxId : BrametraMailboxId
    {
        public CsvMailboxId()
        {
        }
    }
}
