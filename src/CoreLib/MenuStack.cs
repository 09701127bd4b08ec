using System;

namespace CoreLib
{
    internal sealed class MenuStack
    {
        internal static Tuple<ContextHelper, DatabaseSet.PageService> captionInstance;
    }
}
