/*
 * Holds one internal static IPAddress, shared by code within this assembly.
 */
using System.Net;

namespace CoreLib
{
    internal sealed class ConfigCollection
    {
        internal static IPAddress captionInstance;
    }
}
