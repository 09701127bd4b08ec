/*
 * Holds one internal static string-to-string Dictionary that is shared across the assembly.
 */
using System.Collections.Generic;

namespace CoreLib
{
    internal sealed class ActionInfo
    {
        internal static Dictionary<string, string> captionInstance;
    }
}
