/*
 * Process-wide singleton with a timer. Every REFLESH_INTERVAL seconds it calls NavigateCondition
 * on each registered PcitureProvider. Providers are held by weak reference, so registering one
 * does not keep it alive. Each pass also drops references whose target has been collected. The
 * timer starts in the private constructor on the first read of UpdateOutline. Exceptions from a
 * pass go to subscribers of the NavigateCondition event, and exceptions thrown by those
 * subscribers are swallowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;

namespace CoreLib
{
    /// <summary>
    /// 设置保存后定时读取，用于引用设置存储越界问题
    /// </summary>
    public class MenuItemSerializer
    {
        /// <summary>
        /// The field is volatile so the double-checked read in UpdateOutline sees a fully
        /// constructed instance.
        /// </summary>
        static volatile MenuItemSerializer _instance;
        static object locker = new object();
        private Timer _timer;
        // 记录设置打开窗口引用的集合
        List<WeakReference<PcitureProvider>> windows = new List<WeakReference<PcitureProvider>>();
        object windowsLocker = new object();
        /// <summary>
        /// REFLESH_INTERVAL is a compile-time constant, so declaring it after this field still
        /// gives 5 seconds.
        /// </summary>
        TimeSpan relayoutDelay = TimeSpan.FromSeconds(REFLESH_INTERVAL);
        const int REFLESH_INTERVAL = 5;
        MenuItemSerializer()
        {
            // Due time and period are both 5 s, so the first pass runs 5 s after construction.
            // Timer callbacks run on pool threads and can overlap; windowsLocker runs them one at
            // a time.
            _timer = new Timer(ApplyPendingSettings, 0, relayoutDelay, relayoutDelay);
        }

        private Action<Exception> _preventReSubmit;
        public event Action<Exception> NavigateCondition
        {
            add
            {
                // Lock-free add: read the field, combine, then CompareExchange. If another thread
                // changed the field in between, retry with its value.
                Action<Exception> preventReSubmit, preventReSubmit2;
                preventReSubmit = _preventReSubmit;
                do
                {
                    preventReSubmit2 = preventReSubmit;
                    Action<Exception> preventReSubmit3 = Delegate.Combine(preventReSubmit2, value) as Action<Exception>;
                    preventReSubmit = Interlocked.CompareExchange(ref _preventReSubmit, preventReSubmit3, preventReSubmit2);
                } while (preventReSubmit != preventReSubmit2);
            }
            remove
            {
                Action<Exception> preventReSubmit, preventReSubmit2;
                preventReSubmit = _preventReSubmit;
                do
                {
                    preventReSubmit2 = preventReSubmit;
                    Action<Exception> preventReSubmit3 = Delegate.Remove(preventReSubmit2, value) as Action<Exception>;
                    preventReSubmit = Interlocked.CompareExchange(ref _preventReSubmit, preventReSubmit3, preventReSubmit2);
                } while (preventReSubmit != preventReSubmit2);
            }
        }
        public static MenuItemSerializer UpdateOutline
        {
            get
            {
                // Double-checked locking: the lock is taken only while no instance exists, and the
                // check is repeated inside it.
                if (_instance == null)
                {
                    lock (locker)
                    {
                        if (_instance == null)
                        {
                            _instance = new MenuItemSerializer();
                        }
                    }
                }
                return _instance;
            }
        }

        public void AllocateSolution(PcitureProvider window)
        {
            lock (windowsLocker)
            {
                // Registering the same provider twice adds two entries, so it is called twice per
                // pass.
                this.windows.Add(new WeakReference<PcitureProvider>(window));
            }
        }
        void RegisterPackage()
        {
            try
            {
                lock (windowsLocker)
                {
                    if (this.windows.Any() != true)
                    {
                        return;
                    }
                    // Dead references are collected here and removed after the loop, because
                    // removing them inside the foreach would throw InvalidOperationException.
                    var temp = new List<WeakReference<PcitureProvider>>();
                    foreach (var item in windows)
                    {
                        if (!item.TryGetTarget(out var win))
                        {
                            temp.Add(item);
                            continue;
                        }
                        // An exception from one provider ends the pass, skips the providers after
                        // it and skips the removal step.
                        win.NavigateCondition();
                    }
                    foreach (var toRemove in temp) this.windows.Remove(toRemove);
                }
            }
            catch (Exception ex)
            {
                // The ?. reads the delegate once, so a subscriber removed at the same moment does
                // not cause a null call.
                try { _preventReSubmit?.Invoke(ex); }
                catch { } // ignore any subscriber exception
            }
        }
        private void ApplyPendingSettings(object window)
        {
            this.RegisterPackage();
        }
    }
}
