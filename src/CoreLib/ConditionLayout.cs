/*
 * Holds one internal static Mustache FormatCompiler, shared within this assembly.
 */
namespace CoreLib
{
    internal sealed class ConditionLayout
    {
        internal static Mustache.FormatCompiler captionInstance;
    }
}
