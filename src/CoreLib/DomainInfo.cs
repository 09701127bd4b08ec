/*
 * Holds one internal static TreeNodeDesigner field, shared within the assembly.
 */
using Seldevel.ExceptionManagement;

namespace CoreLib
{
    internal sealed class DomainInfo
    {
        internal static TreeNodeDesigner captionInstance;
    }
}
