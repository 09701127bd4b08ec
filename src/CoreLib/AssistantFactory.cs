/*
 * Holds one internal static client object, shared by code within this assembly.
 */
using MagHubClient;

namespace CoreLib
{
    internal sealed class AssistantFactory
    {
        internal static MagnetoClient captionInstance;
    }
}
