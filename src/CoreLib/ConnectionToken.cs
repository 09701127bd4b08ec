/*
 * Hands out one lock object per string key, so callers that lock the same key's object run one at
 * a time.
 */
using System.Collections.Concurrent;

namespace CoreLib
{
    internal class ConnectionToken
    {
        private readonly ConcurrentDictionary<string, object> locks = new ConcurrentDictionary<string, object>();

        public ConnectionToken()
        {

        }

        public object this[string key]
        {
            get
            {
                // Concurrent first requests for a key all receive the single object the dictionary
                // stores.
                return this.locks.GetOrAdd(key, k => new object());
            }
        }
    }
}
