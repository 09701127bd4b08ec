/*
 * Holds one internal static object array, shared across the assembly.
 */
namespace CoreLib
{
    internal sealed class DatabaseManager
    {
        internal static object[] captionInstance;
    }
}
