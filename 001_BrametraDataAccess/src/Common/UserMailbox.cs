namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// A mailbox as the user or the directory names it, before any data service opens it.
    /// </summary>
    public class UserMailbox
    {
        public UserMailbox(string name, string smtpAddress, string password, string recipientType, string userGuid)
        {
            Name = name;
            SmtpAddress = smtpAddress;
            Password = password;
            RecipientType = recipientType;
            UserGuid = userGuid;
        }

        public string Name { get; private set; }

        public string SmtpAddress { get; private set; }

        public string Password { get; private set; }

        /// <summary>
        /// Settable, because the copier fills it in from the directory after the list is made.
        /// </summary>
        public string RecipientType { get; set; }

        public string UserGuid { get; private set; }

        public override string ToString()
        {
            return string.Format("{0} <{1}>", Name, SmtpAddress);
        }
    }
}
