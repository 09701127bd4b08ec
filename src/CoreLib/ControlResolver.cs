/*
 * Acts as a scoped lock. The constructor enters read, upgradeable-read or write mode on the given
 * ReaderWriterLockSlim according to the ViewHelper value, and Dispose exits the same mode. Other
 * ViewHelper values take no lock. ReaderWriterLockSlim must be released on the thread that entered
 * it, so use this in a using block on one thread.
 */
using System;
using System.Threading;

namespace CoreLib
{
    public class ControlResolver : IDisposable
    {
        private readonly ReaderWriterLockSlim _locker;
        private readonly ViewHelper _lockerType;
        public ControlResolver(ReaderWriterLockSlim locker, ViewHelper lockerType)
        {
            _locker = locker;
            _lockerType = lockerType;
            // This mapping must match the exit switch below. A mismatch leaves the lock held or
            // throws SynchronizationLockException on exit.
            switch (_lockerType)
            {
                case ViewHelper.captionInstance:
                    _locker.EnterReadLock();
                    break;
                case ViewHelper.uriPosition:
                    _locker.EnterUpgradeableReadLock();
                    break;
                case ViewHelper.variableHeader:
                    _locker.EnterWriteLock();
                    break;
                default:
                    break;
            }
        }
        public void Dispose()
        {
            this.NavigateCondition(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path releases the lock. The class has no finalizer, so the false path
        /// is reached only from a subclass.
        /// </summary>
        protected virtual void NavigateCondition(bool disposing)
        {
            if (!disposing)
            {
                return;
            }
            switch (_lockerType)
            {
                case ViewHelper.captionInstance:
                    _locker.ExitReadLock();
                    break;
                case ViewHelper.uriPosition:
                    _locker.ExitUpgradeableReadLock();
                    break;
                case ViewHelper.variableHeader:
                    _locker.ExitWriteLock();
                    break;
                default:
                    break;
            }
        }
    }
}
