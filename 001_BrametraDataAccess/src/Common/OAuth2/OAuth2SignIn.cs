// Stand-in for an OAuth2 sign-in service (its token endpoint): not rebuilt here, so no token is ever issued.
namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Sign-in to one OAuth2 service. Tokens are only taken from the task settings: an access
    /// token cannot be obtained or refreshed, and asking for one logs a warning and throws
    /// BrametraOAuth2AuthenticationException.
    /// </summary>
    internal class OAuth2SignIn : IOAuthX
    {
        private BrametraLogger logger_;
        private string serviceName_;
        private string refreshToken_;

        internal OAuth2SignIn(BrametraLogger logger, string serviceName)
        {
            logger_ = logger;
            serviceName_ = serviceName;
        }

        public string ObtainBearerToken(string refreshToken, bool useRefreshTokenOnly = false)
        {
            refreshToken_ = refreshToken;
            string message = string.Format("Cannot obtain an access token from {0}: OAuth2 sign-in is not available.", serviceName_);
            logger_.LogWarning(message);
            throw new BrametraOAuth2AuthenticationException(message);
        }

        /// <summary>
        /// The refresh token last passed to ObtainBearerToken; nothing issues a new one.
        /// </summary>
        public string GetRefreshToken()
        {
            return refreshToken_;
        }
    }
}
