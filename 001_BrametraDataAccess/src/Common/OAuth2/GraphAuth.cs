// Stand-in for the Microsoft Graph OAuth2 sign-in: not rebuilt here, so no token is ever issued.
namespace Brametra.DataAccess.Common
{
    internal class GraphAuth : OAuth2SignIn
    {
        internal GraphAuth(BrametraLogger logger, string appId, string clientId, string clientSecret)
            : base(logger, "Microsoft Graph")
        {
        }
    }
}
