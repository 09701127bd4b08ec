/*
 * Holds one internal static ExceptionLogState field, shared across this assembly.
 */
using Seldevel.ExceptionManagement;

namespace CoreLib
{
    internal sealed class DomainLayout
    {
        internal static ExceptionLogState captionInstance;
    }
}
