/*
 * Holds one internal static PhysicalAddress, shared within this assembly.
 */
using System.Net.NetworkInformation;

namespace CoreLib
{
    internal sealed class DialogList
    {
        internal static PhysicalAddress captionInstance;
    }
}
