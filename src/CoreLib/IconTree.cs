/*
 * Holds one internal static array of EncodingInfo entries, shared within the assembly.
 */
using System.Text;

namespace CoreLib
{
    internal sealed class IconTree
    {
        internal static EncodingInfo[] captionInstance;
    }
}
