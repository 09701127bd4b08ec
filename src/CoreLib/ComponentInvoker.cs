/*
 * Declares a read-only LogEntries sequence of AlertLogEntryModel items.
 */
using System.Collections.Generic;
using Seldevel.Alerts;

namespace CoreLib
{
    public interface ComponentInvoker
    {
        IEnumerable<AlertLogEntryModel> LogEntries { get; }
    }
}
