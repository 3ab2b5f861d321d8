namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// HTTP proxy the connections go through when UseProxy is set.
    /// </summary>
    public class BrametraHTTPProxySettings
    {
        public BrametraHTTPProxySettings()
        {
        }

        public bool UseProxy { get; set; }

        public string Host { get; set; }

        public int Port { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }
    }
}
