namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// SOCKS proxy the connections go through when UseProxy is set; Version is 4 or 5.
    /// </summary>
    public class BrametraSOCKSProxySettings
    {
        public BrametraSOCKSProxySettings()
        {
        }

        public bool UseProxy { get; set; }

        public string Host { get; set; }

        public int Port { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public int Version { get; set; }
    }
}
