using Brametra.DataAccess.Common;
using System.Web;

namespace Brametra.DataAccess.Common
{
    interface IOAuthX
    {
        /// <summary>
        /// When useRefreshTokenOnly is true, only the refresh token is used to get the access
        /// token.
        /// </summary>
        string ObtainBearerToken(string refreshToken, bool useRefreshTokenOnly = false);
        string GetRefreshToken();
    }
}
