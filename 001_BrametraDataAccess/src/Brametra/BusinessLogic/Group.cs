namespace Brametra.BusinessLogic
{
    /// <summary>
    /// A group of mailboxes as Exchange or Microsoft Graph lists it. RecipientTypeDetails decides
    /// how its members are read (RoleGroup, GroupMailbox, MailUniversalDistributionGroup,
    /// MailUniversalSecurityGroup); Graph security groups have it empty.
    /// </summary>
    public class Group
    {
        public string Identity
        {
            get;
            private set;
        }

        public string DisplayName
        {
            get;
            private set;
        }

        public string RecipientTypeDetails
        {
            get;
            private set;
        }

        public Group(string identity, string displayName, string recipientTypeDetails)
        {
            Identity = identity;
            DisplayName = displayName;
            RecipientTypeDetails = recipientTypeDetails;
        }
    }
}
