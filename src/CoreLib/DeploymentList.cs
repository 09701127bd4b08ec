/*
 * Holds one internal static array of IHostStatDef items, shared assembly-wide.
 */
using Seldevel.Model;

namespace CoreLib
{
    internal sealed class DeploymentList
    {
        internal static IHostStatDef[] captionInstance;
    }
}
