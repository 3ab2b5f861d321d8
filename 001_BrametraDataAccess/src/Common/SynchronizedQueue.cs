using System.Collections.Generic;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// First-in first-out queue shared between threads. Get does not wait: on an empty queue it
    /// returns the default value (null for reference types), and the caller polls again.
    /// </summary>
    public class SynchronizedQueue<T>
    {
        private readonly Queue<T> queue_ = new Queue<T>();
        private readonly object lock_ = new object();

        public void Put(T item)
        {
            lock (lock_)
            {
                queue_.Enqueue(item);
            }
        }

        public T Get()
        {
            lock (lock_)
            {
                if (queue_.Count == 0)
                {
                    return default(T);
                }
                return queue_.Dequeue();
            }
        }

        public void Clear()
        {
            lock (lock_)
            {
                queue_.Clear();
            }
        }

        public int Count
        {
            get
            {
                lock (lock_)
                {
                    return queue_.Count;
                }
            }
        }
    }
}
