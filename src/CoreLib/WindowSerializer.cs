using System;
using System.Collections.Generic;
using System.Net;
using System.Linq;
using System.Threading;

namespace CoreLib
{
    public class WindowSerializer
    {
        private ChangeNotificationHandler tokenChanged;
        private List<GroupToken> tokens = new List<GroupToken>();
        private Dictionary<IPAddress, int> indexByAddress = new Dictionary<IPAddress, int>();
        private readonly object syncRoot = new object();

        /// <summary>
        /// Lock-free add and remove: the swap only commits when no other thread changed the
        /// delegate in between, otherwise the loop retries.
        /// </summary>
        public event ChangeNotificationHandler NavigateCondition
        {
            add
            {
                ChangeNotificationHandler original;
                ChangeNotificationHandler newValue;
                do
                {
                    original = this.tokenChanged;

                    newValue = (ChangeNotificationHandler)Delegate.Combine(original, value);
                } while (!ReferenceEquals(original, Interlocked.CompareExchange(ref this.tokenChanged, newValue, original)));
            }

            remove
            {
                ChangeNotificationHandler original;
                ChangeNotificationHandler newValue;
                do
                {
                    original = this.tokenChanged;

                    newValue = (ChangeNotificationHandler)Delegate.Remove(original, value);
                }
                while (!ReferenceEquals(original, Interlocked.CompareExchange(ref this.tokenChanged, newValue, original)));
            }
        }

        /// <summary>
        /// Looks up the token for an address, updating it or creating one; the event fires outside
        /// the lock so handlers cannot block other callers.
        /// </summary>
        public void UpdateOutline(IPAddress address, Func<GroupToken> createToken, Func<GroupToken, bool> updateToken, long sentinelId = 0)
        {
            GroupToken token = default;
            int index = -1;
            ConfigStack lifecycle = default;

            lock (syncRoot)
            {
                if (indexByAddress.TryGetValue(address, out index))
                {
                    token = tokens[index];
                    // A null or false-returning updateToken leaves lifecycle at its default, but
                    // the event is still raised with the existing token.
                    if (updateToken?.Invoke(token) ?? false)
                    {
                        lifecycle = ConfigStack.captionInstance;
                    }
                }
                else
                {
                    // The new token's index is the list count before adding, keeping
                    // indexByAddress aligned with positions in tokens.
                    index = tokens.Count;
                    token = createToken?.Invoke();
                    // If createToken is null or returns null, nothing is stored and no event is
                    // raised.
                    if (token != null)
                    {
                        lifecycle = ConfigStack.uriPosition;
                        tokens.Add(token);
                        indexByAddress.Add(address, index);
                    }
                }
            }

            if (token != null)
            {
                tokenChanged?.Invoke(new TreeNodeEditor { Type = lifecycle, Item = token, Index = index, SentinelID = sentinelId });
            }
        }

        /// <summary>
        /// Runs without the lock, so it can interleave with a concurrent UpdateOutline.
        /// </summary>
        public void AllocateSolution()
        {
            indexByAddress.Clear();
            tokens.Clear();
        }

        public IEnumerable<string> RegisterPackage()
        {
            // Materialised with ToList so callers get a snapshot rather than a live view of the
            // list.
            return tokens.Select(token => string.Join(" ", token.BatchBuildServer())).ToList();
        }
    }
}
