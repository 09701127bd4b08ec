/*
 * Holds one internal static reflection PropertyInfo, shared across the assembly.
 */
using System.Reflection;

namespace CoreLib
{
    internal sealed class Icon
    {
        internal static PropertyInfo captionInstance;
    }
}
