using Brametra.BusinessLogic;
using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.IMAP
{
   internal static class ImapDataServiceFactory
   {
      /// <summary>
      /// Only the IMAP service is built here; the progress information may be null and is passed on
      /// unchanged.
      /// </summary>
      internal static BrametraDataService CreateDataService(ImapConfig imapConfig, CopyingProgressInformation pi = null)
      {
         return new ImapDataService(imapConfig, pi);
      }
   }
}
