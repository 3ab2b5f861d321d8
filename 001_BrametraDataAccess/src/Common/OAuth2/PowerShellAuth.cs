// Stand-in for the Exchange Online PowerShell OAuth2 sign-in: not rebuilt here, so no token is ever issued.
namespace Brametra.DataAccess.Common
{
    internal class PowerShellAuth : OAuth2SignIn
    {
        internal PowerShellAuth(BrametraLogger logger)
            : base(logger, "Exchange Online PowerShell")
        {
        }
    }
}
