/*
 * Holds one internal static ConnectionTable field, shared across the assembly.
 */
namespace CoreLib
{
    internal sealed class ComponentList
    {
        internal static ConnectionTable captionInstance;
    }
}
