using System;

namespace CoreLib
{
    internal sealed class ControlList
    {
        /// <summary>
        /// Value comparison of all 16 bytes; no boxing is involved.
        /// </summary>
        internal static bool NavigateCondition(Guid captionInstance, Guid uriPosition)
        {

            return captionInstance == uriPosition;
        }
    }
}
