using System;

namespace CoreLib
{
    internal sealed class PathStack
    {
        /// <summary>
        /// Throws InvalidCastException unless the object is an Action&lt;string, int&gt;; null passes.
        /// </summary>
        internal static Action<string, int> NavigateCondition(object captionInstance)
        {
            return (Action<string, int>)captionInstance;
        }
    }
}
