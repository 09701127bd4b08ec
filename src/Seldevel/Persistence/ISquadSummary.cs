namespace Seldevel.Persistence
{
    using System;
    using System.Collections.Generic;

    /// <summary>A summary over a squad's targets (SquadSummary is the stored form).</summary>
    public interface ISquadSummary
    {
        int DbID { get; set; }
        bool IsAllTargets { get; set; }
        Guid Guid { get; set; }
        int SquadDbID { get; set; }
        string Description { get; set; }
        List<ISquadSummaryEntry> Entries { get; set; }
    }
}
