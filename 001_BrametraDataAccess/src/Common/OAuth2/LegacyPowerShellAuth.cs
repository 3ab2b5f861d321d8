// Stand-in for the legacy Exchange Online PowerShell OAuth2 sign-in: not rebuilt here, so no token is ever issued.
namespace Brametra.DataAccess.Common
{
    internal class LegacyPowerShellAuth : OAuth2SignIn
    {
        internal LegacyPowerShellAuth(BrametraLogger logger)
            : base(logger, "Exchange Online PowerShell (legacy sign-in)")
        {
        }
    }
}
