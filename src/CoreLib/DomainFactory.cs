using System;

namespace CoreLib
{
    internal sealed class DomainFactory
    {
        internal static UnauthorizedAccessException NavigateCondition(object captionInstance)
        {

            // Returns null for any other exception type instead of throwing.
            return captionInstance as UnauthorizedAccessException;
        }
    }
}
