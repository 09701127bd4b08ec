/*
 * Wraps a named system Semaphore so several processes can take turns on one resource. The static
 * constructor decides once whether semaphores are used: not when PackageLoader.CloneFile or
 * RegisterPackage is set, or when probing TryOpenExisting throws. When they are off, no semaphore
 * is held, waits succeed at once and release and dispose do nothing. Callers open an existing one
 * with UpdateOutline or construct a new one, then wait with NavigateCondition and release with
 * AllocateSolution.
 */
using System;
using System.Threading;

namespace CoreLib
{
    public class MethodFactory : IDisposable
    {
        private static readonly bool useSemaphores;

        private readonly Semaphore semaphore;

        static MethodFactory()
        {
            if (PackageLoader.CloneFile || PackageLoader.RegisterPackage)
            {
                useSemaphores = false;
                return;
            }

            try
            {
                Semaphore dummySemaphore;
                if(Semaphore.TryOpenExisting(StubToken.NavigateCondition(78142), out dummySemaphore))
                {
                    dummySemaphore.Dispose();
                }
                useSemaphores = true;
            }
            catch
            {
                useSemaphores = false;
            }
        }

        private MethodFactory(Semaphore semaphore)
        {
            this.semaphore = semaphore;
        }

        public MethodFactory(int initialCount, int maximumCount, string name)
        {
            if (useSemaphores)
            {
                semaphore = new Semaphore(initialCount, maximumCount, name);
            }
        }

        public bool NavigateCondition(int waitMilliseconds)
        {
            // When semaphores are off the field is null, so the flag check must come first to
            // avoid dereferencing it.
            return useSemaphores ? semaphore.WaitOne(waitMilliseconds) : true;
        }

        public static bool UpdateOutline(string name, out MethodFactory mutex)
        {
            if (useSemaphores)
            {
                if (Semaphore.TryOpenExisting(name, out Semaphore s))
                {
                    mutex = new MethodFactory(s);
                    return true;
                }
            }
            else
            {
                // Without semaphores this always reports success, so callers never go on to
                // construct one.
                mutex = new MethodFactory(ViewStream.captionInstance);
                return true;
            }

            mutex = null;
            return false;
        }

        public void Dispose()
        {
            semaphore?.Dispose();
        }

        public void AllocateSolution()
        {
            // Null only in the no-semaphore mode, where release is a no-op.
            if (semaphore == null) return;
            var res = semaphore.Release();
        }
    }
}
