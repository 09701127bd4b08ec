/*
 * Extension methods that open a ControlResolver scope on a ReaderWriterLockSlim in read,
 * upgradeable-read or write mode. Disposing the result releases that mode.
 */
using System;
using System.Threading;

namespace CoreLib
{
    public static class IconCollection
    {
        public static IDisposable NavigateCondition(this ReaderWriterLockSlim locker)
        {
            return new ControlResolver(locker, ViewHelper.captionInstance);
        }
        public static IDisposable UpdateOutline(this ReaderWriterLockSlim locker)
        {
            return new ControlResolver(locker, ViewHelper.uriPosition);
        }
        public static IDisposable AllocateSolution(this ReaderWriterLockSlim locker)
        {
            return new ControlResolver(locker, ViewHelper.variableHeader);
        }
    }
}
