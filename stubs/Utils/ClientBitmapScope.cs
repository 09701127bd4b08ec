// Replaces Utils.ClientBitmapScope (bounded worker pool): queued work runs on at most maxThreads named background threads, which end after idleTimeout without work.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Utils
{
    public class ClientBitmapScope : IDisposable
    {
        private readonly string name;
        private readonly int maxThreads;
        private readonly TimeSpan idleTimeout;
        // Each item runs its work when called with true and cancels its task when called with false.
        private readonly Queue<Action<bool>> work = new Queue<Action<bool>>();
        private int threads;
        private int idle;
        private bool disposed;

        public ClientBitmapScope(string name, int maxThreads, TimeSpan idleTimeout)
        {
            this.name = name;
            this.maxThreads = maxThreads;
            this.idleTimeout = idleTimeout;
        }

        /// <summary>
        /// Queues the function; the task ends with its result or its exception, or is cancelled
        /// when the scope is disposed before the function started.
        /// </summary>
        public Task<T> RegisterPackage<T>(Func<T> function)
        {
            var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (work)
            {
                if (disposed)
                {
                    throw new ObjectDisposedException(name);
                }
                work.Enqueue(run =>
                {
                    if (!run)
                    {
                        completion.TrySetCanceled();
                        return;
                    }
                    try
                    {
                        completion.TrySetResult(function());
                    }
                    catch (Exception ex)
                    {
                        completion.TrySetException(ex);
                    }
                });
                if (work.Count > idle && threads < maxThreads)
                {
                    threads++;
                    new Thread(Run) { Name = name, IsBackground = true }.Start();
                }
                Monitor.Pulse(work);
            }
            return completion.Task;
        }

        private void Run()
        {
            while (true)
            {
                Action<bool> item;
                lock (work)
                {
                    while (work.Count == 0)
                    {
                        if (disposed)
                        {
                            threads--;
                            return;
                        }
                        idle++;
                        bool woken = Monitor.Wait(work, idleTimeout);
                        idle--;
                        if (!woken && work.Count == 0)
                        {
                            threads--;
                            return;
                        }
                    }
                    item = work.Dequeue();
                }
                item(true);
            }
        }

        /// <summary>
        /// Work already running finishes; work not started yet is cancelled.
        /// </summary>
        public void Dispose()
        {
            Action<bool>[] pending;
            lock (work)
            {
                if (disposed)
                {
                    return;
                }
                disposed = true;
                pending = work.ToArray();
                work.Clear();
                Monitor.PulseAll(work);
            }
            foreach (var item in pending)
            {
                item(false);
            }
        }
    }
}
