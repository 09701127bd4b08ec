/*
 * Holds one internal static IRouteHostStats field, shared within the assembly.
 */
using Seldevel.Model;

namespace CoreLib
{
    internal sealed class ComponentEventArgs
    {
        internal static IRouteHostStats captionInstance;
    }
}
