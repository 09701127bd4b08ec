/*
 * Holds one internal static MemoryStream, shared by code within the assembly.
 */
using System.IO;

namespace CoreLib
{
    internal sealed class GroupLayout
    {
        internal static System.IO.MemoryStream captionInstance;
    }
}
