/*
 * Holds one internal static Task that yields a bool, shared assembly-wide.
 */
using System.Threading.Tasks;

namespace CoreLib
{
    internal sealed class FileContext
    {
        internal static Task<bool> captionInstance;
    }
}
