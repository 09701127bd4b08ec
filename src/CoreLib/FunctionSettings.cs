/*
 * Holds one internal static AssemblyTree field, shared within the assembly.
 */
namespace CoreLib
{
    internal sealed class FunctionSettings
    {
        internal static AssemblyTree captionInstance;
    }
}
