/*
 * Holds one internal static ISquad field, shared within this assembly.
 */
using Seldevel.Persistence;

namespace CoreLib
{
    internal sealed class AssistantStream
    {
        internal static ISquad captionInstance;
    }
}
