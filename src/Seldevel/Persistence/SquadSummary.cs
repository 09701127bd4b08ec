/*
 * Mutable summary record holding scalar fields plus a list of entry objects, built empty and then
 * populated through its public setters.
 */
using Remoting;
using System;
using System.Collections.Generic;

namespace Seldevel.Persistence
{
    [ConstructClass]
    public class SquadSummary : ISquadSummary
    {
        public SquadSummary()
        {

        }

        public int DbID { get; set; }

        public bool IsAllTargets { get; set; }

        public Guid Guid { get; set; }

        public int SquadDbID { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Starts as an empty list, so callers can add entries without a null check unless a setter
        /// replaces it.
        /// </summary>
        public List<ISquadSummaryEntry> Entries { get; set; } = new List<ISquadSummaryEntry>();
    }
}
