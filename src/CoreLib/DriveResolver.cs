/*
 * Holds one internal static IHostStatDef field, shared within the assembly.
 */
using Seldevel.Model;

namespace CoreLib
{
    internal sealed class DriveResolver
    {
        internal static IHostStatDef captionInstance;
    }
}
