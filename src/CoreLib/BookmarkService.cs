/*
 * Holds one internal static Dictionary mapping int keys to RegistryResolver values.
 */
using System.Collections.Generic;

namespace CoreLib
{
    internal sealed class BookmarkService
    {
        internal static Dictionary<int, RegistryResolver> captionInstance;
    }
}
