namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// OAuth2 tokens and application credentials of one service. The values start empty, which
    /// the callers read as "no OAuth2".
    /// </summary>
    public class BrametraOAuth2Credentials
    {
        public BrametraOAuth2Credentials()
        {
            AccessToken = string.Empty;
            RefreshToken = string.Empty;
            ClientId = string.Empty;
            ClientSecret = string.Empty;
        }

        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }

        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        /// <summary>
        /// Gets a new access token from the sign-in service, with the stored refresh token when
        /// there is one, and keeps the refresh token the service hands back.
        /// </summary>
        internal void UpdateAccessToken(IOAuthX auth)
        {
            AccessToken = auth.ObtainBearerToken(RefreshToken, !string.IsNullOrEmpty(RefreshToken));
            RefreshToken = auth.GetRefreshToken();
        }
    }
}
