/*
 * Holds one internal static MenuItemDesigner field, shared across the assembly.
 */
namespace CoreLib
{
    internal sealed class BuilderResolver
    {
        internal static MenuItemDesigner captionInstance;
    }
}
