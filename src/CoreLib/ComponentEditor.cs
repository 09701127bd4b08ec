/*
 * Holds one internal static IProgressInfo field, shared across this assembly.
 */
using Seldevel.Model;

namespace CoreLib
{
    internal sealed class ComponentEditor
    {
        internal static IProgressInfo captionInstance;
    }
}
