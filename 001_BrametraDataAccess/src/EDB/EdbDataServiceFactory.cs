using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.EDB
{
    /// <summary>
    /// Single entry point that builds the read-only offline database data service from its
    /// configuration.
    /// </summary>
    static class EdbDataServiceFactory
    {
        static EdbDataServiceFactory()
        {
        }

        internal static BrametraDataService CreateDataService(EdbConfig edbConfig)
        {
            return new EdbDataService(edbConfig);
        }
    }
}
