/*
 * Occurrence times for one stack-trace hash, with one time added each time a bundle with that hash
 * is merged.
 */
using System;
using System.Collections.Generic;

namespace Seldevel.ExceptionManagement
{
    public class ExceptionOccurrence
    {
        public List<DateTime> OccurrenceTimestamps { get; set; } = new List<DateTime>();

        public string ExceptionHash { get; set; }
    }
}
