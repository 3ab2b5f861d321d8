// Stand-in for the Office 365 (Exchange Web Services) OAuth2 sign-in: not rebuilt here, so no token is ever issued.
namespace Brametra.DataAccess.Common
{
    internal class Office365Auth : OAuth2SignIn
    {
        internal Office365Auth(BrametraLogger logger, string appId, string clientId, string clientSecret)
            : base(logger, "Office 365")
        {
        }
    }
}
