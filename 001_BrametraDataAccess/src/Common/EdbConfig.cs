using System.Text;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Settings of an Exchange database (EDB) source: the file and the mailbox to open, chosen by
    /// id or by name.
    /// </summary>
    public class EdbConfig : BrametraConfig
    {
        public EdbConfig()
        {
        }

        public override string SourceType
        {
            get { return "EDB"; }
        }

        public string FilePath { get; set; }

        public BrametraMailboxId MailboxId { get; set; }

        public string MailboxName { get; set; }

        protected override void AppendSettings(StringBuilder sb)
        {
            sb.AppendFormat("File path: {0}\n", FilePath);
            sb.AppendFormat("Mailbox: {0}\n", MailboxName);
        }
    }
}
