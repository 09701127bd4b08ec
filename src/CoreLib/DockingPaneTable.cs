/*
 * Holds one internal static sequence of SmtpAttachment items, shared assembly-wide.
 */
using System.Collections.Generic;
using Seldevel.Alerts;

namespace CoreLib
{
    internal sealed class DockingPaneTable
    {
        internal static IEnumerable<SmtpAttachment> captionInstance;
    }
}
