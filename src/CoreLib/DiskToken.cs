/*
 * Holds one internal static DeploymentSerializer field, shared across this assembly.
 */
namespace CoreLib
{
    internal sealed class DiskToken
    {
        internal static DeploymentSerializer captionInstance;
    }
}
