using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.LocalFS.Maildir
{
    /// <summary>
    /// Creates the Maildir data service from its configuration.
    /// </summary>
    internal static class MaildirDataServiceFactory
    {
        // создаем соединение
        internal static BrametraDataService CreateDataService
            (MaildirConfig maildirConfig)
        {
            return new MaildirDataService(maildirConfig);
        }
    }
}
