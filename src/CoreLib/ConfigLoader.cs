/*
 * Holds one internal static DirectoryHelper field, shared within the assembly.
 */
namespace CoreLib
{
    internal sealed class ConfigLoader
    {
        internal static DirectoryHelper captionInstance;
    }
}
