using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.LocalFS.Maildir
{
    /// <summary>
    /// Maildir store that writes each item as a standard file chosen by item class.
    /// </summary>
    internal class MaildirDataService : LocalFSDataService
    {
        internal MaildirDataService(MaildirConfig config) 
            : base(config)
        {
            _itemConverter = new MaildirItemToStringConverter();
        }

        /// <summary>
        /// Appointments become iCalendar files, contacts vCards, and everything else, including
        /// unknown classes, MIME messages.
        /// </summary>
        protected override string DetermineFileExtension(string itemClass)
        {
            switch (itemClass)
            {
                case "IPM.Appointment":
                    return ".ics";

                case "IPM.Contact":
                    return ".vcf";

                default:
                    return ".eml";
            }
        }
    }
}
