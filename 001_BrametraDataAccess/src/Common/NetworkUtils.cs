using System.Net;

namespace Brametra.DataAccess.Common
{
    public static class NetworkUtils
    {
        /// <summary>
        /// Adds TLS 1.2 to the protocols the connections of this process may negotiate.
        /// </summary>
        public static void EnableTls12()
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        }
    }
}
