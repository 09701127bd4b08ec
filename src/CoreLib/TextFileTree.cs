using System;

namespace CoreLib
{
    internal sealed class TextFileTree
    {
        /// <summary>
        /// Throws InvalidCastException unless the object is an Action; null passes.
        /// </summary>
        internal static Action NavigateCondition(object captionInstance)
        {
            return (Action)captionInstance;
        }
    }
}
