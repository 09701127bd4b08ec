/*
 * Extension that reports whether the exception, or any exception down its inner chain, is a T or a
 * subclass of T.
 */
using System;

namespace CoreLib
{
    public static class StreamToken
    {
        public static bool NavigateCondition<T>(this Exception ex) where T : Exception
        {
            if (ex is T)
                return true;
            if (ex.InnerException != null)
                return ex.InnerException.NavigateCondition<T>();
            return false;
        }
    }
}
