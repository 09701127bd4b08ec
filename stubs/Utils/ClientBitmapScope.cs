// Replaces Utils.ClientBitmapScope (named worker pool): queued work runs on up to a set number of its own threads; only the members callers use.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Utils
{
    /// <summary>
    /// Runs queued work on at most maxThreads background threads named name. A thread left
    /// without work for idleTimeout ends; a new one starts when work comes again.
    /// </summary>
    public class ClientBitmapScope : IDisposable
    {
        private readonly string _name;
        private readonly int _maxThreads;
        private readonly TimeSpan _idleTimeout;
        private readonly object _sync = new object();
        // Each entry runs its work when called with true and cancels its task when called with false.
        private readonly Queue<Action<bool>> _queue = new Queue<Action<bool>>();
        private int _threads;
        private int _idle;
        private bool _disposed;

        public ClientBitmapScope(string name, int maxThreads, TimeSpan idleTimeout)
        {
            _name = name;
            _maxThreads = Math.Max(1, maxThreads);
            _idleTimeout = idleTimeout;
        }

        /// <summary>
        /// Queues work; the task ends with its result or its exception.
        /// </summary>
        public Task<T> RegisterPackage<T>(Func<T> work)
        {
            var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Action<bool> entry = run =>
            {
                if (!run)
                {
                    completion.TrySetCanceled();
                    return;
                }
                try
                {
                    completion.TrySetResult(work());
                }
                catch (Exception ex)
                {
                    completion.TrySetException(ex);
                }
            };

            lock (_sync)
            {
                if (_disposed)
                    throw new ObjectDisposedException(_name);

                _queue.Enqueue(entry);
                if (_queue.Count <= _idle)
                {
                    Monitor.Pulse(_sync);
                }
                else if (_threads < _maxThreads)
                {
                    _threads++;
                    var thread = new Thread(Work) { IsBackground = true, Name = _name };
                    thread.Start();
                }
            }
            return completion.Task;
        }

        private void Work()
        {
            while (true)
            {
                Action<bool> entry;
                lock (_sync)
                {
                    while (_queue.Count == 0)
                    {
                        if (_disposed)
                        {
                            _threads--;
                            return;
                        }
                        _idle++;
                        bool woken = Monitor.Wait(_sync, _idleTimeout);
                        _idle--;
                        if (!woken && _queue.Count == 0)
                        {
                            _threads--;
                            return;
                        }
                    }
                    entry = _queue.Dequeue();
                }
                entry(true);
            }
        }

        /// <summary>
        /// Work not yet started is cancelled; work already running finishes.
        /// </summary>
        public void Dispose()
        {
            List<Action<bool>> pending;
            lock (_sync)
            {
                if (_disposed)
                    return;
                _disposed = true;
                pending = new List<Action<bool>>(_queue);
                _queue.Clear();
                Monitor.PulseAll(_sync);
            }
            foreach (var entry in pending)
                entry(false);
        }
    }
}
