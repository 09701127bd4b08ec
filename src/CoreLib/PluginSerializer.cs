using System;
using AngleSharp.Html.Parser;

namespace CoreLib
{
    internal sealed class PluginSerializer
    {
        /// <summary>
        /// Returns the handle for the type without needing any instance of it.
        /// </summary>
        internal static RuntimeTypeHandle NavigateCondition()
        {
            return typeof(HtmlParser).TypeHandle;
        }
    }
}
