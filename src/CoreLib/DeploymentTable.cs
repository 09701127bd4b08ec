/*
 * Holds one internal static RouteHosts field, shared across this assembly.
 */
using Seldevel.Model;

namespace CoreLib
{
    internal sealed class DeploymentTable
    {
        internal static RouteHosts captionInstance;
    }
}
