/*
 * Holds one internal static IRouteHostStat field, shared across the assembly.
 */
using Seldevel.Model;

namespace CoreLib
{
    internal sealed class GroupSerializer
    {
        internal static IRouteHostStat captionInstance;
    }
}
