using System.Collections.Generic;
using System.Threading.Tasks;
using CoreLib;

namespace Seldevel.Model
{
    /// <summary>
    /// What happened to a summary, as SummaryChanged tells it.
    /// </summary>
    [Remoting.Contract(1)]
    public enum SummaryChangeType
    {
        HostAdded,
        HostRemoved,
        HostUpdated,
        HostIPChanged,
        CollectorStarted,
        CollectorPaused,
    }

    /// <summary>
    /// One host of a summary: the collector it belongs to and its host ID there.
    /// </summary>
    public interface ISummaryItem
    {
        string CollectorID { get; set; }
        int HostID { get; set; }
        int DbID { get; set; }
    }

    public interface ISummaryChangedEventArgs
    {
        string SummaryGuid { get; set; }
        SummaryChangeType ChangeType { get; set; }
        string CollectorID { get; set; }
        int HostID { get; set; }
    }

    /// <summary>
    /// A summary: hosts gathered from several collectors, with their events forwarded.
    /// TreeNodeHelper serves it; SummaryProxy reaches it from a client.
    /// </summary>
    public interface ISummary : System.IDisposable
    {
        event GroupScope TraceHopEvent;
        event HostNameResolvedHandler HostNameResolved;
        event FileService TargetHostChanged;
        event SummaryChangedHandler SummaryChanged;
        event SummaryRenamedHandler SummaryRenamed;
        event MemoryStream CollectorConfigurationChanged;
        event DiskContext CollectorStatusChanged;
        event MemoryTree CollectorTraceIntervalChanged;

        string ContractID { get; set; }
        List<ISummaryItem> Hosts { get; set; }
        bool IsAllTargets { get; set; }
        string UniqueID { get; set; }
        int DbID { get; set; }
        string Name { get; set; }
        string ConfigurationID { get; set; }

        void SetName(string newName);
        void SetConfigID(string configID);
        Task SetConfigIDAsync(string configID);
        void AddHost(string collectorID, int hostID);
        void RemoveHost(string collectorID, int hostID);
        void RemoveAllHostsFromSession(string sessionID);
        bool AnyRequireEntireDataAggregation();
    }
}
