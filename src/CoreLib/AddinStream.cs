/*
 * Holds one internal static Task, shared by code within this assembly.
 */
using System.Threading.Tasks;

namespace CoreLib
{
    internal sealed class AddinStream
    {
        internal static Task captionInstance;
    }
}
