using Brametra.BusinessLogic;
using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.EWS
{
    internal static class EwsDataServiceFactory
    {
        /// <summary>
        /// Returns the EWS implementation behind the common data service type; the progress
        /// information may be null and is passed on unchanged.
        /// </summary>
        internal static BrametraDataService CreateDataService(EwsConfig ewsConfig, CopyingProgressInformation pi = null)
        {
            EwsDataService dataService = new EwsDataService(ewsConfig, pi);
            return dataService;
        }
    }
}
