/*
 * Holds one internal static enumerator over MenuItemStack.RegistrySettings items.
 */
using System.Collections.Generic;

namespace CoreLib
{
    internal sealed class GroupSite
    {
        internal static IEnumerator<MenuItemStack.RegistrySettings> captionInstance;
    }
}
