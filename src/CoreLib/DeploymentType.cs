/*
 * Holds one internal static PaneDictionary field, shared within the assembly.
 */
namespace CoreLib
{
    internal sealed class DeploymentType
    {
        internal static PaneDictionary captionInstance;
    }
}
