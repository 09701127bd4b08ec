/*
 * Returns the object as IDisposable, or null when the object is null or does not implement that
 * interface.
 */
using System;

namespace CoreLib
{
    internal sealed class XmlFileConverter
    {
        internal static IDisposable NavigateCondition(object captionInstance)
        {
            IDisposable service;

            service = captionInstance as IDisposable;
            return service;
        }
    }
}
