using System.Collections.Generic;

namespace Brametra.DataAccess.EWS
{
    /// <summary>
    /// Counting helper for the per-batch error statistics that the worker threads log.
    /// </summary>
    internal static class DictionaryExtensions
    {
        /// <summary>
        /// Adds one to the count kept for key; a key seen for the first time starts at one.
        /// </summary>
        internal static void Increment<TKey>(this Dictionary<TKey, int> dictionary, TKey key)
        {
            int count;
            dictionary.TryGetValue(key, out count);
            dictionary[key] = count + 1;
        }
    }
}
