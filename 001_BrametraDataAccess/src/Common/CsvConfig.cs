namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Settings of a CSV destination: one items file per mailbox, with a description file beside
    /// it.
    /// </summary>
    public class CsvConfig : SingleFileConfig
    {
        public CsvConfig()
        {
        }

        public override string SourceType
        {
            get { return "CSV"; }
        }

        /// <summary>
        /// The data service finds the description file by replacing this ending.
        /// </summary>
        public override string FileExtension
        {
            get { return "-items.csv"; }
        }
    }
}
