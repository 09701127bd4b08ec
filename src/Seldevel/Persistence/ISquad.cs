namespace Seldevel.Persistence
{
    using System;

    /// <summary>A named group of sessions that run together (Squad is the stored form).</summary>
    public interface ISquad
    {
        int DbID { get; set; }
        Guid Guid { get; set; }
        DateTime CreatedTimestamp { get; set; }
        string Description { get; set; }
        bool IsCurrentlyRunning { get; set; }
        bool Deletable { get; }
        bool IsNewlyCreated { get; set; }
        bool HasDefaultDescription { get; }
        bool IsSentinelSquad { get; }
    }
}
