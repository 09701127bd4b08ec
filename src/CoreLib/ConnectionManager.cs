/*
 * Holds one internal static IOException, shared by code within this assembly.
 */
using System.IO;

namespace CoreLib
{
    internal sealed class ConnectionManager
    {
        internal static IOException captionInstance;
    }
}
