using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.CSV
{
    internal static class CsvDataServiceFactory
    {
        /// <summary>
        /// The only place a CSV data service is built.
        /// </summary>
        internal static BrametraDataService CreateDataService(CsvConfig csvConfig)
        {
            return new CsvDataService(csvConfig);
        }
    }
}
