/*
 * Holds one internal static BuilderFactory field, shared within this assembly.
 */
namespace CoreLib
{
    internal sealed class IconOptions
    {
        internal static BuilderFactory captionInstance;
    }
}
