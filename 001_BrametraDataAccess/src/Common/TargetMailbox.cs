namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Pairs a source PST file with the mailbox (or output name) it is copied to.
    /// </summary>
    public class TargetMailbox
    {
        public TargetMailbox(string pstFilePath, string mailbox)
        {
            PstFilePath = pstFilePath;
            Mailbox = mailbox;
        }

        public string PstFilePath { get; private set; }

        public string Mailbox { get; private set; }
    }
}
