/*
 * Holds one internal static list of MetaUI.MetaSetting items, shared assembly-wide.
 */
using System.Collections.Generic;

namespace CoreLib
{
    internal sealed class DatabaseProvider
    {
        internal static List<MetaUI.MetaSetting> captionInstance;
    }
}
