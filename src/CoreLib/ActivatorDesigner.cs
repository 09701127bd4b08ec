/*
 * Holds one internal static byte array, shared by the code in this assembly.
 */
namespace CoreLib
{
    internal sealed class ActivatorDesigner
    {
        internal static byte[] captionInstance;
    }
}
