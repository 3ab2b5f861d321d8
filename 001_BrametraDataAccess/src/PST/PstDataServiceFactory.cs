using System.Windows.Forms;
using Brametra.DataAccess.Common;
using Brametra.BusinessLogic;

namespace Brametra.DataAccess.PST
{
	using Brametra.BusinessLogic;
	using Brametra.DataAccess.Common;

	/// <summary>
	/// Return a datasource for a profile.
	/// </summary>
	internal static class PstDataServiceFactory
	{
		static PstDataServiceFactory()
		{
		}

		/// <summary>
		/// Return a Data Service that can operates on a profile.
		/// </summary>
		/// <param name="pstConfig"></param>
		/// <param name="pi"></param>
		/// <returns></returns>
		internal static BrametraDataService CreateDataService(PstConfig pstConfig, CopyingProgressInformation pi = null)
		{
			// Each call builds a new PstDataService, so callers never share one; pi may stay null
			// when no copy progress is reported.
			return new PstDataService(pstConfig, pi);
		}
	}

}
