/*
 * Holds one internal static ConfigProvider field, shared across the assembly.
 */
namespace CoreLib
{
    internal sealed class CommandEditor
    {
        internal static ConfigProvider captionInstance;
    }
}
