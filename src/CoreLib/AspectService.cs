/*
 * Holds one internal static ReferenceEditor field, shared across the assembly.
 */
using Seldevel.Common;

namespace CoreLib
{
    internal sealed class AspectService
    {
        internal static ReferenceEditor captionInstance;
    }
}
