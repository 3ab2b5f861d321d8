// Stands in for the Chilkat library's Mailboxes class, implemented on MailKit/MimeKit.
using System.Collections.Generic;

namespace Chilkat
{
    /// <summary>
    /// The result of a LIST: full mailbox names and their flags, e.g. "\HasChildren \Noselect".
    /// </summary>
    public class Mailboxes
    {
        private readonly List<string> names_ = new List<string>();
        private readonly List<string> flags_ = new List<string>();

        public int Count
        {
            get
            {
                return names_.Count;
            }
        }

        public string GetName(int index)
        {
            if (index < 0 || index >= names_.Count)
            {
                return null;
            }
            return names_[index];
        }

        public string GetFlags(int index)
        {
            if (index < 0 || index >= flags_.Count)
            {
                return null;
            }
            return flags_[index];
        }

        internal void AddMailbox(string name, string flags)
        {
            names_.Add(name);
            flags_.Add(flags);
        }
    }
}
