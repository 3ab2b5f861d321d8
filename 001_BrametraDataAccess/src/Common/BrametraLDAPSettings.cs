namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Directory (LDAP) login used to look up mailboxes of an on-premises domain.
    /// </summary>
    public class BrametraLDAPSettings
    {
        public BrametraLDAPSettings()
        {
        }

        public string Domain { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }
    }
}
