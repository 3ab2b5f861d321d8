using System;

using Brametra.BusinessLogic;

namespace Brametra.UI.ConsoleApp
{
	internal class LicenseChecker
	{
		internal bool IsLicenseExpired()
		{
			// Local date is compared, so the tool stops working on the day after the drop date.
			if (DateTime.Now.Date > WhiteLabelledBuild.CustomValues.BetaDropDate)
			{
				return true;
			}

			return false;
		}
	}
}
