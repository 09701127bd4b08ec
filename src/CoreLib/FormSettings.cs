/*
 * Holds one internal static float array, shared across the assembly.
 */
namespace CoreLib
{
    internal sealed class FormSettings
    {
        internal static float[] captionInstance;
    }
}
