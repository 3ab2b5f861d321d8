namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Settings of a Maildir destination.
    /// </summary>
    public class MaildirConfig : LocalFSConfig
    {
        public MaildirConfig(string path)
            : base(path)
        {
        }

        public override string SourceType
        {
            get { return "Maildir"; }
        }
    }
}
