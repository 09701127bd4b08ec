/*
 * Holds one internal static ViewInvoker field, shared across the assembly.
 */
namespace CoreLib
{
    internal sealed class AssistantOptions
    {
        internal static ViewInvoker captionInstance;
    }
}
