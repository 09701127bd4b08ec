/*
 * Holds one internal static ProjectHelper field, shared within the assembly.
 */
namespace CoreLib
{
    internal sealed class ActivityOptions
    {
        internal static ProjectHelper captionInstance;
    }
}
