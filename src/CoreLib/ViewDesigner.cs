/*
 * Returns the object as an ObjectDisposedException, or any subclass of it, using as; it gives null
 * for null input or any other type.
 */
using System;

namespace CoreLib
{
    internal sealed class ViewDesigner
    {
        internal static ObjectDisposedException NavigateCondition(object captionInstance)
        {
            ObjectDisposedException exception;

            exception = captionInstance as ObjectDisposedException;
            return exception;
        }
    }
}
