using System;
using System.ComponentModel;
using System.Net;
using System.Runtime.InteropServices;

using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.PST
{
    /// <summary>
    /// Connects a network share (UNC path) with given credentials through WNetAddConnection2, so
    /// a PST file on that share can be opened. The connection is not persistent.
    /// </summary>
    internal class NetworkConnection
    {
        // The share is already connected with other credentials; the existing connection is used.
        private const int kErrorSessionCredentialConflict_ = 1219;

        public NetworkConnection()
        {
        }

        /// <summary>
        /// The user name is sent as DOMAIN\user when the credential carries a domain. Any failure
        /// other than a credential conflict is logged and thrown as Win32Exception.
        /// </summary>
        public void AddConnection(string networkPath, NetworkCredential credentials, BrametraLogger logger)
        {
            var netResource = new NetResource
            {
                Scope = ResourceScope.GlobalNetwork,
                ResourceType = ResourceType.Disk,
                DisplayType = ResourceDisplaytype.Share,
                RemoteName = networkPath
            };

            var userName = String.IsNullOrEmpty(credentials.Domain)
                ? credentials.UserName
                : String.Format(@"{0}\{1}", credentials.Domain, credentials.UserName);

            logger.LogDebug("Connecting to the network path: " + networkPath);

            int result = WNetAddConnection2(netResource, credentials.Password, userName, 0);

            if (result == kErrorSessionCredentialConflict_)
            {
                logger.LogWarning("The network path " + networkPath + " is already connected with other credentials: " + new Win32Exception(result).Message);
                return;
            }

            if (result != 0)
            {
                var exception = new Win32Exception(result, "Cannot connect to the network path " + networkPath + ": " + new Win32Exception(result).Message);
                logger.LogError(exception);
                throw exception;
            }
        }

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetAddConnection2(NetResource netResource, string password, string username, int flags);

        /// <summary>
        /// NETRESOURCEW.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class NetResource
        {
            public ResourceScope Scope;
            public ResourceType ResourceType;
            public ResourceDisplaytype DisplayType;
            public int Usage;
            public string LocalName;
            public string RemoteName;
            public string Comment;
            public string Provider;
        }
    }
}
