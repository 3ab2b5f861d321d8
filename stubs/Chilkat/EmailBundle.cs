// Stands in for the Chilkat library's EmailBundle class, implemented on MailKit/MimeKit.
using System.Collections.Generic;

namespace Chilkat
{
    /// <summary>
    /// The emails returned by one fetch, in the order of the requested ids.
    /// </summary>
    public class EmailBundle
    {
        private readonly List<Email> emails_ = new List<Email>();

        public int MessageCount
        {
            get
            {
                return emails_.Count;
            }
        }

        public Email GetEmail(int index)
        {
            if (index < 0 || index >= emails_.Count)
            {
                return null;
            }
            return emails_[index];
        }

        internal void AddEmail(Email email)
        {
            emails_.Add(email);
        }
    }
}
