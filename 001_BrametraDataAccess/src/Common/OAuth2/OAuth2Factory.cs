// Stand-in for the IMAP providers' OAuth2 sign-in: not rebuilt here, so no token is ever issued.
namespace Brametra.DataAccess.Common
{
    internal static class OAuth2Factory
    {
        /// <summary>
        /// The sign-in for the IMAP server of the config.
        /// </summary>
        internal static IOAuthX CreateOAuth2(ImapConfig config, BrametraLogger logger)
        {
            return new OAuth2SignIn(logger, "the IMAP server " + config.Url);
        }
    }
}
