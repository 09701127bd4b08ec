using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using CoreLib;
using MetaUI;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Settings;

namespace Seldevel.Controller
{
    /// <summary>
    /// The ping server contract: served by NetworkEventArgs, proxied to clients by TreeNodeLoader.
    /// Holds the members its callers use through this interface.
    /// </summary>
    public interface IPingServer
    {
        event AddinLayout SentinelLndDeviceDataReceived;

        string CreateNewTrace(string targetDescription, IPAddress targetIP, string targetHostname, string configID, TimeSpan traceInterval, string newSessionID, bool autoStart);
        Task<string> CreateNewTraceAsync(string targetDescription, IPAddress targetIP, string targetHostname, string configID, TimeSpan traceInterval, string newSessionID, bool autoStart);
        Task<string> CreateNewTraceOnSentinel(string targetDescription, string configID, TimeSpan traceInterval, long sentinelID, bool waitForFirstTrace);
        ICollector GetCollectorByID(string collectorID);
        Task<ICollector> GetCollectorByIDAsync(string collectorID);
        string GetCollectorIDBySessionID(string sessionID);
        string[] GetRunningCollectorsIDs();
        int CollectorCount();
        int RunningCollectorCount();
        TimeSpan GetDefaultTraceInterval();
        string LoadSession(string sessionID);
        string DeleteSession(string sessionID);
        IProgressInfo CreateProgressInfo();
        string LoadPP2(byte[] fileBytes, string loaderID, int numOfSamples, bool importToDB, string newSessionID, string targetDescription, bool bWorkspace = false);
        Task<byte[]> SavePP2(string collectorID, DateTime startTime, DateTime endTime, int maxSampleCount, ILicense license);
        ICollectorSessionData[] GetCollectorSessionData();
        string[] GetDatabaseIntegrity();

        ISquad GetRunningSquad();
        Task<ISquad> StartNewSquad(string description);
        ISummary GetAllTargetsSummary();
        ISummary CreateNewSummary(string name);
        ISummary FindSummaryByUniqueID(string summaryUniqueID);
        Task<IHostStatDef[]> GetAllHostStatDefs();

        IMetaStuff GetSettingMetaUI(string metaUIType);
        IMetaStuff GetPacketTypeMeta(string genName);
        MetaSettings GetNewServerConfig();
        void SaveMetaSettings(MetaSettings settings);

        ICloudConnectSessionInfo[] GetCloudConnectSessionInfos();
        Task<IMagnetoConnectionInfo> GetMagnetoConnectionInfo();
        Task<ISentinelConnectionInfo> GetSentinelConnectionInfo();
        Task<bool> IsMagnetoEnabledAsync();
        Task<IEnumerable<ClientSentinelInfo>> GetSentinels();
        Task<bool> StartLndOnSentinel(long sentinelID, string requestGuid, bool useArp, bool useSsdp, bool useSubnetping, bool useZeroconf);
        Task<bool> StopLndOnSentinel(long sentinelID, string requestGuid);
    }
}
