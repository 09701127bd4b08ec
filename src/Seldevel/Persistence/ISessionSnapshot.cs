namespace Seldevel.Persistence
{
    using System;
    using System.Net;
    using CoreLib;
    using Seldevel.Controller;

    /// <summary>
    /// A stored session as the master storage lists it (QueueSet is the stored form).
    /// </summary>
    public interface ISessionSnapshot
    {
        long DbID { get; set; }
        string SessionID { get; set; }
        DateTime StartTime { get; set; }
        DateTime EndTime { get; set; }
        IPAddress TargetIP { get; set; }
        SessionPersistenceMode PersistenceMode { get; set; }
        DynamicDnsMode DynamicDnsMode { get; set; }
        string SentinelID { get; set; }
        string MagnetoID { get; set; }
        long HubSessionID { get; set; }
        long HubSentinelID { get; set; }
        CollectorMode CollectorMode { get; set; }
        int AdHocLoadCycles { get; set; }
        long SampleCount { get; set; }
        bool HasSamples { get; set; }
        string TargetDescription { get; set; }
        string OriginalTarget { get; set; }
        SessionState State { get; set; }
    }
}
