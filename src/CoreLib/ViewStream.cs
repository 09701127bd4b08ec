using System.Threading;

namespace CoreLib
{
    /// <summary>
    /// Null-value holder: the semaphore MethodFactory wraps when named semaphores are off.
    /// </summary>
    internal static class ViewStream
    {
        internal static readonly Semaphore captionInstance = null;
    }
}
