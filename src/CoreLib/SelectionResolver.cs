/*
 * Shares reverse host-name lookups. One in-flight Task per address sits in a ConcurrentDictionary,
 * and callers for the same address get that task. Each task is scheduled through a
 * ClientBitmapScope pool and removed from the map when it finishes, whether it succeeds or fails,
 * so the next request starts a fresh lookup.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Utils;

namespace CoreLib
{
    public static class SelectionResolver
    {
        static ConcurrentDictionary<IPAddress, Task<string>> resolveTasks = new ConcurrentDictionary<IPAddress, Task<string>>();
        static ClientBitmapScope pool = new ClientBitmapScope(StubToken.NavigateCondition(76378), 40, TimeSpan.FromSeconds(15));
        static object resolveReverseHostNameLocker = new object();
        public static Task<string> NavigateCondition(ResourceFactory resolver, IPAddress address)
        {
            // Fast path without the lock: an address already in flight returns the existing task.
            if (resolveTasks.TryGetValue(address, out var task))
            {
                return task;
            }
            // The map is not rechecked here. Two callers who both miss the fast path each start a
            // task; TryAdd keeps the first one in the map and the second caller gets its own task.
            lock (resolveReverseHostNameLocker)
            {
                task = pool.RegisterPackage(() => resolver.NavigateCondition(address, false).FirstOrDefault());
                if (resolveTasks.TryAdd(address, task))
                {
                    var _ = task.ContinueWith(t => resolveTasks.TryRemove(address, out var _));
                }
                return task;
            }
        }
    }
}
