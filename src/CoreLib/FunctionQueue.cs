/*
 * Holds one internal static ExpandoObject whose members can be added at runtime.
 */
using System.Dynamic;

namespace CoreLib
{
    internal sealed class FunctionQueue
    {
        internal static ExpandoObject captionInstance;
    }
}
