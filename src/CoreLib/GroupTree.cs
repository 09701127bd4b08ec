/*
 * Holds one internal static ActionStack field, shared within this assembly.
 */
using Seldevel.Controller;

namespace CoreLib
{
    internal sealed class GroupTree
    {
        internal static ActionStack captionInstance;
    }
}
