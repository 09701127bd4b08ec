/*
 * Holds one internal static reflection MethodInfo, shared across the assembly.
 */
namespace CoreLib
{
    internal sealed class MemoryProvider
    {
        internal static System.Reflection.MethodInfo captionInstance;
    }
}
