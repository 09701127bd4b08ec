/*
 * Holds one internal static Process, shared by code within this assembly.
 */
using System.Diagnostics;

namespace CoreLib
{
    internal sealed class DatabaseTable
    {
        internal static Process captionInstance;
    }
}
