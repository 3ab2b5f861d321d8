using Brametra.DataAccess.Common;
using Brametra.DataAccess.CSV;
using Brametra.DataAccess.EDB;
using Brametra.DataAccess.EWS;
using Brametra.DataAccess.IMAP;
using Brametra.DataAccess.LocalFS.Maildir;
using Brametra.DataAccess.LocalFS.XML;
using Brametra.DataAccess.PST;

namespace Brametra.BusinessLogic
{
	/// <summary>
	/// Maps each concrete config type to the factory of its connector.
	/// </summary>
	public static class DataServiceFactory
	{
		public static BrametraDataService CreateDataService(BrametraConfig config, CopyingProgressInformation pi = null)
		{
			// The first matching type wins, so a config deriving from two listed types takes the
			// earlier branch.
			if (config is EwsConfig)
			{
				return CreateDataService((EwsConfig)config, pi);
			}
			else if (config is PstConfig)
			{
				return CreateDataService((PstConfig)config, pi);
			}
			else if (config is ImapConfig)
			{
				return CreateDataService((ImapConfig)config, pi);
			}
			else if (config is EdbConfig)
			{
				// EDB, Maildir, XML and CSV factories take no progress information, so pi is
				// ignored for them.
				return CreateDataService((EdbConfig)config);
			}
			else if (config is MaildirConfig)
			{
				return CreateDataService((MaildirConfig)config);
			}
			else if (config is XmlConfig)
			{
				return XmlDataServiceFactory.CreateDataService((XmlConfig)config);
			}
			else if (config is CsvConfig)
			{
				return CsvDataServiceFactory.CreateDataService((CsvConfig)config);
			}

			// An unknown or null config yields null rather than an exception.
			return null;
		}

		private static BrametraDataService CreateDataService(EwsConfig ewsConfig, CopyingProgressInformation pi = null)
		{
			return EwsDataServiceFactory.CreateDataService(ewsConfig, pi);
		}

		private static BrametraDataService CreateDataService(PstConfig pstConfig, CopyingProgressInformation pi = null)
		{
			return PstDataServiceFactory.CreateDataService(pstConfig, pi);
		}

		private static BrametraDataService CreateDataService(ImapConfig imapConfig, CopyingProgressInformation pi = null)
		{
			return ImapDataServiceFactory.CreateDataService(imapConfig, pi);
		}

		private static BrametraDataService CreateDataService(EdbConfig edbConfig)
		{
			return EdbDataServiceFactory.CreateDataService(edbConfig);
		}

		private static BrametraDataService CreateDataService(MaildirConfig edbConfig)
		{
			return MaildirDataServiceFactory.CreateDataService(edbConfig);
		}
	}
}
