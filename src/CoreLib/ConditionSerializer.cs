/*
 * Holds one internal static AssistantStack field, shared across the assembly.
 */
using Seldevel.Alerts;

namespace CoreLib
{
    internal sealed class ConditionSerializer
    {
        internal static AssistantStack captionInstance;
    }
}
