// Stands in for the Chilkat library's MessageSet class, implemented on MailKit/MimeKit.
using System.Collections.Generic;
using System.Text;

namespace Chilkat
{
    /// <summary>
    /// A sorted set of message UIDs or sequence numbers.
    /// </summary>
    public class MessageSet
    {
        private readonly List<int> ids_ = new List<int>();

        public bool HasUids
        {
            get; set;
        }

        public int Count
        {
            get
            {
                return ids_.Count;
            }
        }

        public int GetId(int index)
        {
            if (index < 0 || index >= ids_.Count)
            {
                return -1;
            }
            return ids_[index];
        }

        /// <summary>
        /// Keeps the set sorted ascending; an id already present is not added again.
        /// </summary>
        public void InsertId(int id)
        {
            int index = ids_.BinarySearch(id);
            if (index < 0)
            {
                ids_.Insert(~index, id);
            }
        }

        public void RemoveId(int id)
        {
            int index = ids_.BinarySearch(id);
            if (index >= 0)
            {
                ids_.RemoveAt(index);
            }
        }

        public bool ContainsId(int id)
        {
            return ids_.BinarySearch(id) >= 0;
        }

        /// <summary>
        /// IMAP sequence-set form with runs collapsed, e.g. 1,2,3,5,7,8 gives "1:3,5,7:8".
        /// </summary>
        public string ToCompactString()
        {
            var sb = new StringBuilder();
            int i = 0;
            while (i < ids_.Count)
            {
                int j = i;
                while (j + 1 < ids_.Count && ids_[j + 1] == ids_[j] + 1)
                {
                    ++j;
                }
                if (sb.Length > 0)
                {
                    sb.Append(',');
                }
                sb.Append(ids_[i]);
                if (j > i)
                {
                    sb.Append(':').Append(ids_[j]);
                }
                i = j + 1;
            }
            return sb.ToString();
        }

        internal IList<int> Ids
        {
            get
            {
                return ids_;
            }
        }
    }
}
