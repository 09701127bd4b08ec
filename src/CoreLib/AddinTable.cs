/*
 * Holds one internal static SendEmail instance, shared within this assembly.
 */
using Seldevel.Alerts.Actions;

namespace CoreLib
{
    internal sealed class AddinTable
    {
        internal static SendEmail captionInstance;
    }
}
