using Microsoft.Win32;
using System;

namespace Brametra.BusinessLogic
{
	public static class RequiredSoftwareChecker
	{
		public static string GetNameForVisualCPP2010SP1RedistributablePackage()
		{
			// Chooses by the bitness of the running process, not of the operating system.
			return Environment.Is64BitProcess ?
				"Microsoft Visual C++ 2010 SP1 Redistributable Package (x64)" :
				"Microsoft Visual C++ 2010 SP1 Redistributable Package (x86)";
		}

		public static string GetDownloadLinkForVisualCPP2010SP1RedistributablePackage()
		{
			return Environment.Is64BitProcess ?
				"https://www.microsoft.com/en-us/download/details.aspx?id=13523" :
				"https://www.microsoft.com/en-us/download/details.aspx?id=8328";
		}

		public static string GetNameForDotNetFramework4FullProfile()
		{
			return "Microsoft .NET Framework 4";
		}

		public static string GetDownloadLinkForDotNetFramework4FullProfile()
		{
			return "https://www.microsoft.com/en-us/download/details.aspx?id=17718";
		}

		public static bool IsVisualCPP2010RedistributablePackageInstalled()
		{
			// A 64-bit process needs the x64 runtime, a 32-bit process the x86 one.
			return Environment.Is64BitProcess ?
				IsVisualCPP2010RedistributablePackageX64Installed() : IsVisualCPP2010RedistributablePackageX86Installed();
		}

		private static bool IsVisualCPP2010RedistributablePackageX86Installed()
		{
			// Either of two product codes counts as installed; the second is checked only when the
			// first is absent.
			if (IsPackageInstalled("{196BB40D-1578-3D01-B289-BEFC77A11A1E}"))
				return true;
			return IsPackageInstalled("{F0C3E5D1-1ADE-321E-8167-68EF0DE699A5}");
		}

		private static bool IsVisualCPP2010RedistributablePackageX64Installed()
		{
			if (IsPackageInstalled("{DA5E371C-6333-3D8A-93A4-6FD5B20BCC6E}"))
				return true;
			return IsPackageInstalled("{1D8E6291-B0D5-35EC-8441-6616F567A0F7}");
		}

		/// <summary>
		/// Installed means the Uninstall subkey for this product code exists; its values are not
		/// read.
		/// </summary>
		private static bool IsPackageInstalled(string productCode)
		{
			// The registry view follows the process bitness, so a 32-bit process reads the 32-bit
			// Uninstall keys.
			var baseKey32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
				Environment.Is64BitProcess ? RegistryView.Registry64 : RegistryView.Registry32);
			return baseKey32.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + productCode) != null;
		}

		public static bool IsDotNetFramework4ClientProfileInstalled()
		{
			// The .NET key is read from the 32-bit view whatever the process bitness.
			var baseKey32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
			var subKey = baseKey32.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Client");
			// A missing key counts as not installed; a missing Install value defaults to empty,
			// which is not "1".
			return subKey == null ? false : subKey.GetValue("Install", "").ToString() == "1";
		}

		public static bool IsDotNetFramework4FullProfileInstalled()
		{
			var baseKey32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
			var subKey = baseKey32.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full");
			return subKey == null ? false : subKey.GetValue("Install", "").ToString() == "1";
		}
	}
}
