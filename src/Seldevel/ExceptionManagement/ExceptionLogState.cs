/*
 * Root object stored as the log's JSON: the latest bundle per hash and each hash's occurrence
 * history.
 */
using System.Collections.Generic;

namespace Seldevel.ExceptionManagement
{
    public class ExceptionLogState
    {
        public List<ExceptionBundle> Bundles { get; set; } = new List<ExceptionBundle>();
        public List<ExceptionOccurrence> Occurrences { get; set; } = new List<ExceptionOccurrence>();
    }
}
