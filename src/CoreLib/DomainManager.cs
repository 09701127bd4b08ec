/*
 * Holds one internal static IDisposable, shared by code within the assembly.
 */
using System;

namespace CoreLib
{
    internal sealed class DomainManager
    {
        internal static IDisposable captionInstance;
    }
}
