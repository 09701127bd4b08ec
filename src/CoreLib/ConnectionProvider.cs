/*
 * Holds one internal static int array, shared across the assembly.
 */
namespace CoreLib
{
    internal sealed class ConnectionProvider
    {
        internal static int[] captionInstance;
    }
}
