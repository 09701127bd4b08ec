/*
 * Declares the shared contracts of the program: callback delegates for trace, alert, sentinel,
 * persistence and DNS events, plus interfaces for session storage, alert configuration storage,
 * name lookup, image rendering and upload, settings, platform folders, the screen service and the
 * collector. Nearly everything here is a signature without a body. The only executable code is the
 * pair of default members on ICollector, which cast the implementing object to ViewInvoker. Types
 * marked with Contract carry explicit Member numbers on the properties that take part in
 * serialization. Members without a number are left out of that set and must be rebuilt or
 * recomputed on the receiving side.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Dynamic = System.Dynamic;
using Remoting;
using Seldevel.Alerts;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.ExceptionManagement;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Persistence;

#endregion

namespace CoreLib
{
    public delegate void SessionPersistenceUpdateHandler(ISessionPersistenceUpdateArgs args);

    public delegate void SentinelOfflineNotificationHandler(ISentinelOfflineNotificationArgs args);

    public delegate void LicenseHandler(ILicense license);

    public delegate void ErrorHandler(string message, Exception e);

    public delegate bool HostFilter(IHost host, string collectorID);

    public delegate void NotifyHandler();

    /// <summary>
    /// Works in two steps: the caller first asks for the action belonging to a session ID and only
    /// then invokes that action with an AssemblyTree, so the session lookup can happen once and the
    /// action can be kept and reused.
    /// </summary>
    public delegate Action<AssemblyTree> SessionActionProvider(string sessionId);

    /// <summary>
    /// The state and conditionDidChange arguments together can express the same four cases as
    /// ConditionTriggeredState: Passed with no change, Passed with a change, Failed with no change,
    /// and Failed with a change.
    /// </summary>
    public delegate void AlertActionFiredHandler(Alert alert, AlertAction action, AlertCondition condition, AlertEvaluationState state, bool conditionDidChange, ITraceEventArgs traceEventArgs);


    public delegate void SentinelConnectionChangedHandler(ISentinelConnectionChangedArgs args);

    public delegate void SummaryChangedHandler(ISummaryChangedEventArgs args);

    public delegate void ClientAlertActionHandler(IClientAlertActionEventArgs args);

    public delegate void RouteChangedHandler(IRouteChangeEventArgs args);

    public delegate void MagnetoSentinelOnlineStatusChangedHandler(IMagnetoSentinelOnlineStatusChangedArgs args);

    public delegate void RefreshHandler();

    public delegate void NextTraceStartedHandler(INextTraceStartedEventArgs args);

    public delegate void TraceEventHandler(ITraceEventArgs args);

    public delegate void MessageHandler(string message);

    public delegate void HostNameResolvedHandler(IHostNameResolutionArgs args);

    public delegate void SummaryRenamedHandler(string summaryUniqueID, string newName);

    public delegate void DynamicDnsModeChangedHandler(ISessionDynamicDnsModeChangedEventArgs args);

    public delegate void HostHasAlertChangedHandler(IHostHasAlertChangedArgs args);

    public interface IImageUploader
    {
        Task<string> UploadAsync(Stream imageStream, DiskEventArgs options);
    }

    public interface IImageRenderer
    {
        /// <summary>
        /// The result is an ISaveableImage, so the caller can choose interlacing and then write it
        /// to any Stream, including one later passed to an uploader.
        /// </summary>
        Task<ISaveableImage> RenderAsync(DiskEventArgs options);
    }

    public delegate void SentinelClientConnectionChangedHandler(ISentinelClientConnectionChangedArgs args);

    public delegate void AggregationProcessStateHandler(IAggregationProcessState args);

    public interface ISettingsStore
    {
        void Save(IconService settings);
        IconService Load();
        void Reset();
        IEnumerable<BitmapManager> Entries { get; }
    }

    /// <summary>
    /// Holds a raw unmanaged pointer and a length with no lifetime tracking. Copying the struct
    /// copies only the pointer, so the memory behind Data must stay valid for as long as any copy
    /// is used. Reading or writing the pointer field needs an unsafe context.
    /// </summary>
    public struct NativeBuffer
    {
        public unsafe void* Data;
        public int Length;
    }

    /// <summary>
    /// Buffer points at NativeBuffer values rather than embedding them. The frame therefore depends
    /// on two separately owned memory regions, the one behind Data and the one behind Buffer, and
    /// both must outlive the frame. Handle is an IntPtr, so it can be passed around without unsafe
    /// code.
    /// </summary>
    public struct NativeFrame
    {
        public unsafe void* Data;
        public uint Flags;
        public unsafe NativeBuffer* Buffer;
        public int Count;
        public IntPtr Handle;
        public int Offset;
        public int Size;
    }

    public delegate void AgentEnablementChangedHandler(IAgentEnablementChangedArgs args);

    public interface IDisplayItem
    {
        string ID { get; }
        string DisplayName { get; }
    }

    /// <summary>
    /// Reports partial failure as data rather than by throwing. Missing route IDs, failed
    /// sample-set loads and deletion exceptions arrive as arrays, so a handler has to inspect each
    /// array instead of relying on a catch block.
    /// </summary>
    public delegate void DataLoadCompletedHandler(int[] missingRouteDbIDs, long[] failedSampleSetIDLoads, int deletedSampleSetCount, Exception[] deletionExceptions);

    /// <summary>
    /// Besides its query and delete members, the store raises Error to hand exceptions to
    /// subscribers. Because it is IDisposable, whoever creates the store is responsible for
    /// disposing it.
    /// </summary>
    public interface IPersistenceStore : IDisposable
    {
        event Action<Exception> Error;
        IAlertConfigStorage AlertConfigStorage { get; }
        ImageQueue SquadStorage { get; }
        string GetSessionName(string sessionID);
        byte[] ExportData();
        ISessionSnapshot[] GetSnapshots(string sessionID);
        ISessionSyncState[] GetSyncStates(string sessionID);
        /// <summary>
        /// The tuple elements are unnamed, so callers read them as Item1 (a long) and Item2 (a
        /// string). Their meaning is set only by the implementation.
        /// </summary>
        ValueTuple<long, string> GetSessionInfo(string sessionID);
        ISessionSnapshot[] GetAllSnapshots();
        QueueSet LoadSession(string sessionID);
        string[] GetSessionIDs();
        bool IsOpen();
        void DeleteSession(string sessionID);
        long GetSessionSize(string sessionID);
        /// <summary>
        /// The two out parameters come before sessionID, so a call looks like
        /// GetSessionTimeRange(out s, out e, id).
        /// </summary>
        void GetSessionTimeRange(out DateTime start, out DateTime end, string sessionID);
        void FlushSession(string sessionID);
    }

    public interface IDnsResolver
    {
        string[] GetHostNames(IPAddress address, bool useCache);
        IPAddress[] GetAddresses(string hostName, AddressFamily addressFamily);
    }

    public interface IAlertConfigStorage
    {
        void SaveConfigBundle(AlertComponentConfigBundle bundle);
        void SaveHostMaskBinding(HostMaskAlertBinding binding);
        void SaveSessionHostBinding(SessionHostAlertBinding binding);
        void SaveAlert(AlertConfig config);
        void SaveCondition(AlertConditionConfig config);
        void SaveAction(AlertActionConfig config);
        void DeleteAlert(string id);
        void DeleteCondition(string id);
        void DeleteAction(string id);
        void DeleteSessionBindings(string id);
        void DeleteHostMaskBinding(string id);
        AlertConfigCollections LoadAll();
        /// <summary>
        /// The cap is passed with every entry rather than configured once, so each call may apply a
        /// different limit to how many entries are kept.
        /// </summary>
        void AddLogEntry(AlertLogEntry entry, int maxEntries);
        IEnumerable<AlertLogEntry> GetLogEntries();
    }

    public delegate void RunningSquadHandler(ISquad runningSquad);

    /// <summary>
    /// Every member has a setter except Timestamp, which is read-only, so code that fills in these
    /// statistics cannot change when a sample was taken.
    /// </summary>
    public interface IHostSampleStats
    {
        float LatencyAverage { get; set; }
        float LatencyMinimum { get; set; }
        float LatencyMaximum { get; set; }
        int SentCount { get; set; }
        int LostCount { get; set; }
        bool HasStartStop { get; set; }
        bool HasNonParticipating { get; set; }
        float Jitter { get; set; }
        int HostDbID { get; set; }
        long RouteBitMask { get; set; }
        short RouteLength { get; set; }
        DateTime Timestamp { get; }
        int RouteID { get; set; }
    }

    public enum ToggleState
    {
        Off = 0,
        On = 1
    }

    /// <summary>
    /// Receives the Jint JavaScript engine that ran the script, together with the loader and the
    /// resulting attribute.
    /// </summary>
    public delegate void ScriptLoadedHandler(Jint.Engine engine, CommandScope loader, ClientAttribute result);

    public delegate void ExceptionHandler(Exception ex);

    public delegate void HostUpdatedHandler(ReferenceContext host, long updateNumber);

    public interface IRunnable
    {
        void Run();
    }

    public interface IPlatformInfo
    {
        ProductOS ProductOS { get; }
        MenuItemService AboutInfo { get; }
        Pp2Platform PP2Platform { get; }
        string AppDataFolder { get; }
        string DocumentsFolder { get; }
        string LogFolder { get; }
        string TempFolder { get; }
    }

    public delegate ViewInvoker CollectorFactory(string targetDescription, IPAddress targetIP, string targetHostname, string configID, TimeSpan traceInterval, string newSessionID, long hubSessionID, CollectorMode mode, string magnetoID, string sentinelID, long hubSentinelID, bool autoStart);

    public delegate void SampleSetAddedHandler(DirectoryHelper sampleSet, bool createdNewRoute);

    /// <summary>
    /// Because this is a Flags enum, values combine bitwise. Added | Removed gives 3, meaning both
    /// kinds happened, and a test such as (kind &amp; ChangeKinds.Removed) != 0 is true for both 2
    /// and 3. None is 0 and matches no flag.
    /// </summary>
    [Flags]
    public enum ChangeKinds
    {
        None = 0,
        Added = 1,
        Removed = 2
    }

    public interface ILicensedDownloader
    {
        /// <summary>
        /// When version is omitted, the implementation receives -1.
        /// </summary>
        Task<byte[]> DownloadAsync(string resourceName, ILicense license, int version = -1);
    }

    /// <summary>
    /// The values rise in the order a load proceeds, and default(LoadState) is NotLoaded.
    /// </summary>
    public enum LoadState
    {
        NotLoaded = 0,
        Loading = 1,
        Loaded = 2
    }

    public interface ISaveableImage : NGraphics.IImage
    {
        void EnableInterlacing(bool enable);
        void Save(Stream target);
    }

    public enum ListOrder
    {
        Ascending = 0,
        Descending = 1
    }

    /// <summary>
    /// The values increase with seriousness, so an integer comparison such as severity &gt;=
    /// Severity.Warning selects both Warning and Error.
    /// </summary>
    public enum Severity
    {
        Info = 0,
        Warning = 1,
        Error = 2
    }

    /// <summary>
    /// An unassigned field of this type is NotEvaluated, which keeps "not yet checked" separate
    /// from both Passed and Failed.
    /// </summary>
    public enum AlertEvaluationState
    {
        NotEvaluated = 0,
        Passed = 1,
        Failed = 2
    }

    /// <summary>
    /// The parameter name forcePausedTreshold keeps its existing spelling, so named-argument calls
    /// must use that spelling.
    /// </summary>
    public delegate void TraceScheduledHandler(TimeSpan interhopDelay, bool isStartTrace, DateTime forcePausedTreshold);
}

namespace ScreenService
{
    /// <summary>
    /// GetPage and DoAction share the same request and response contracts. The two resource getters
    /// return raw bytes and text by name.
    /// </summary>
    public interface IScreenService
    {
        IScreenResponse GetPage(IScreenRequest request);
        IScreenResponse DoAction(IScreenRequest request);
        byte[] GetBinaryResource(string resourceName);
        string GetStringResource(string resourceName);
    }

    /// <summary>
    /// Only Page and the three serialized strings carry Member numbers. EditableSettings,
    /// WorkingStateData, RequestParams and ForAlerts do not, so anything held only in those typed
    /// forms is not part of the numbered contract. The marked BeforeSerialize and AfterDeserialize
    /// hooks are the points around transfer where the two forms can be reconciled. WorkingStateData
    /// and RequestParams have getters only, so callers can fill them in place but cannot replace
    /// them.
    /// </summary>
    [Contract(1)]
    public interface IScreenRequest
    {
        [Member(1)]
        String Page { get; set; }
        [Member(2)]
        string SerializedEditableSettings { get; set; }
        MetaUI.MetaSettings EditableSettings { get; set; }
        [Member(3)]
        string SerializedWorkingStateData { get; set; }
        Dynamic.ExpandoObject WorkingStateData { get; }
        [Member(4)]
        string SerializedRequestParams { get; set; }
        Dynamic.ExpandoObject RequestParams { get; }

        [BeforeSerialize()]
        void BeforeSerialize();
        [AfterDeserialize()]
        void AfterDeserialize();

        bool ForAlerts { get; }
    }

    /// <summary>
    /// The Member numbers run 1, 2, 4, 5, with 3 unused. EditableSettings and WorkingStateData are
    /// unnumbered typed views, and WorkingStateData can be changed in place but not reassigned
    /// through this contract.
    /// </summary>
    [Contract(1)]
    public interface IScreenResponse
    {
        [Member(1)]
        String HTML { get; set; }
        [Member(2)]
        string SerializedTraits { get; set; }
        [Member(4)]
        string SerializedEditableSettings { get; set; }
        [Member(5)]
        string SerializedWorkingStateData { get; set; }
        MetaUI.MetaSettings EditableSettings { get; set; }
        Dynamic.ExpandoObject WorkingStateData { get; }
        
        [BeforeSerialize()]
        void BeforeSerialize();
        [AfterDeserialize()]
        void AfterDeserialize();
    }
}

namespace Seldevel.Alerts
{
    /// <summary>
    /// With no explicit values, the members number 0 to 3 in declaration order, so PassUnchanged is
    /// the default. The Display names are what a UI that reads DataAnnotations shows.
    /// </summary>
    public enum ConditionTriggeredState
    {
        [Display(Name = "Passing")]
        PassUnchanged,
        [Display(Name = "Started Passing")]
        PassChanged,
        [Display(Name = "Failing")]
        FailUnchanged,
        [Display(Name = "Started Failing")]
        FailChanged
    }

    /// <summary>
    /// AddMaskToAlert returns a string while AddHostToAlert returns nothing, so only the mask call
    /// gives its caller a result to use.
    /// </summary>
    public interface IAlertSystem
    {
        event CoreLib.EditorResolver ClientAlertActionFired;
        event CoreLib.ClientAlertActionHandler ClientAlertActionTested;
        Seldevel.Settings.Server.EmailSettings EmailSettings { get; }
        ConditionStateTrigger[] ConditionStateTriggers { get; }
        int GetAlertConfigCount();
        string GetAlertActionName(string alertActionTypeID);
        IEnumerable<AlertLogEntry> GetAlertLogEntries();
        IEnumerable<ISessionAlertConfig> GetAllAlertConfigsForSession(string sessionID);
        void SaveAlertConfigs(IEnumerable<AlertComponentConfigBundle> configBundles);
        void AddHostToAlert(int alertID, string sessionID, int hostID);
        string AddMaskToAlert(int alertID, int maskID, string mask);
    }

    [Contract(1)]
    public interface ISessionAlertConfig
    {
        [Member(1)]
        int AlertID { get; set; }
        [Member(2)]
        int HostID { get; set; }
    }

    /// <summary>
    /// ConditionStatePassed and ConditionStateChanged together encode the four
    /// ConditionTriggeredState cases. TraceEventArgs is itself an interface-typed numbered member,
    /// so it is carried along with the rest of the event.
    /// </summary>
    [Contract(1)]
    public interface IClientAlertActionEventArgs
    {
        [Member(1)]
        int AlertID { get; set; }
        [Member(2)]
        string AlertName { get; set; }
        [Member(3)]
        int HostID { get; set; }
        [Member(4)]
        string SessionID { get; set; }
        [Member(5)]
        int AlertActionID { get; set; }
        [Member(6)]
        string AlertActionType { get; set; }
        [Member(7)]
        string SerializedAlertAction { get; set; }
        [Member(8)]
        bool ConditionStatePassed { get; set; }
        [Member(9)]
        bool ConditionStateChanged { get; set; }
        [Member(10)]
        ITraceEventArgs TraceEventArgs { get; set; }
        [Member(11)]
        string HistoryData { get; set; }
        [Member(12)]
        string AgentName { get; set; }
    }

    /// <summary>
    /// ConditionState stores the enum directly, so its underlying value 0 to 3 is what is carried
    /// for member 9.
    /// </summary>
    [Contract(1)]
    public interface IAlertLogEntry
    {
        [Member(1)]
        int ID { get; set; }
        [Member(2)]
        int AlertID { get; set; }
        [Member(3)]
        int AlertActionID { get; set; }
        [Member(4)]
        string AlertActionType { get; set; }
        [Member(5)]
        int AlertConditionID { get; set; }
        [Member(6)]
        string SessionID { get; set; }
        [Member(7)]
        int HostID { get; set; }
        [Member(8)]
        DateTime Timestamp { get; set; }
        [Member(9)]
        ConditionTriggeredState ConditionState { get; set; }
        [Member(10)]
        string ActionDesc { get; set; }
    }
}

namespace Seldevel.Controller
{
    /// <summary>
    /// DisplayString has no Member number and no setter, so it is derived on each side rather than
    /// transferred.
    /// </summary>
    [Contract(1)]
    public interface IClientSentinelInfo
    {
        [Member(1)]
        string Name { get; set; }
        [Member(2)]
        long ID { get; set; }
        [Member(3)]
        string UniqueID { get; set; }
        [Member(4)]
        bool IsOnline { get; set; }
        [Member(5)]
        string SecurityKey { get; set; }

        string DisplayString { get; }
    }

    [Contract(1)]
    public interface IAgentEnablementChangedArgs
    {
        [Member(1)]
        bool Enabled { get; set; }
    }

    [Contract(1)]
    public interface IAggregationProcessState
    {
        [Member(1)]
        bool Started { get; set; }
    }

    [Contract(1)]
    public interface ICloudConnectBetaStatusChangedArgs
    {
        [Member(1)]
        bool Enabled { get; set; }
    }

    /// <summary>
    /// Many queries come in pairs, one blocking and one returning a Task, such as GetStatus and
    /// GetStatusAsync or GetTraceInterval and GetTraceIntervalAsync. SetPersistenceMode returns a
    /// Task and must be awaited even though its name has no Async suffix.
    /// </summary>
    public interface ICollector
    {
        event CoreLib.HostHasAlertChangedHandler HostHasAlertChanged;
        event CoreLib.GroupScope TraceHopEvent;
        event CoreLib.MenuItemConverter StatusChanged;
        event CoreLib.DriveLayout PersistenceModeChanged;
        event CoreLib.DynamicDnsModeChangedHandler DynamicDnsModeChanged;
        event CoreLib.BitmapCollection CommentsChanged;
        event CoreLib.HostNameResolvedHandler HostNameChanged;
        event CoreLib.MemoryStream ConfigurationChanged;
        event CoreLib.MemoryTree TraceIntervalChanged;
        event CoreLib.AssemblyDesigner FinalHopOnlyChanged;
        event CoreLib.FileService TargetHostChanged;

        IHost TargetHost { get; }
        string CollectorID { get; }
        string SessionID { get; }
        string SentinelID { get; }
        long HubSentinelID { get; }
        string OriginalTarget { get; }
        DateTime FirstStartedAt { get; }
        bool IsTracingFullRoute { get; }
        bool RequiresEntireDataAggregation();
        Task<SessionPersistenceMode> GetPersistenceModeAsync();
        SessionPersistenceMode GetPersistenceMode();
        Task SetPersistenceMode(SessionPersistenceMode newMode);
        void SetDynamicDnsMode(DynamicDnsMode newMode);
        bool IsTracingToFullRoute();
        bool HostHasAlert(int hostID);
        void SetHostHasAlert(int hostID, bool hasAlert);
        CollectorStatus GetStatus();
        Task<CollectorStatus> GetStatusAsync();
        string GetSentinelName();
        Task<string> GetSentinelNameAsync();
        CollectorStatus Close(bool allCollectorsClosing);
        CollectorStatus Start();
        CollectorStatus Pause();
        CollectorStatus AdminAppropriation(bool disable);
        IList<IComment> GetComments();
        IComment UpdateComment(IComment comment, CommentAction action);
        IHost GetTargetHost();
        IHost GetHost(int hostID);
        int FindHostByIP(IPAddress ip);
        string GetOriginalTargetWithAlias();
        IHost[] GetHosts(int[] hostIDs);
        string GetConfigurationName();
        Task<string> GetConfigurationNameAsync();
        void SetConfiguration(string configID);
        /// <summary>
        /// The comment parameter defaults to null, so callers can adjust the route without
        /// attaching a comment.
        /// </summary>
        void AdjustRoute(bool showFullRoute, CoreLib.TreeNodeDictionary comment = null);
        string GetConfigurationID();
        Task<string> GetConfigurationIDAsync();
        void SetTraceInterval(TimeSpan interval);
        Task<TimeSpan> GetTraceIntervalAsync();
        TimeSpan GetTraceInterval();
        IDateTimeRange GetDataTemporals();
        /// <summary>
        /// Takes a time window plus a number of extra samples before it and a cap on how many
        /// samples to load, so the amount loaded is bounded by maxSamplesToLoad rather than by the
        /// width of the window.
        /// </summary>
        void EnsureSampleRangeLoaded(DateTime startTime, DateTime endTime, int extraSamplesBefore, int maxSamplesToLoad);
        float GetTargetHostAverageLatency(DateTime startTime, DateTime endTime);
        bool HasBeenPersisted();
        IRouteHostStats GetTraceStatsByHostIDs(int[] hostIDs, DateTime startDatime, DateTime endDatime, int[] StatDefIDs);
        IRouteHostStats GetTraceStats(DateTime startDatime, DateTime endDatime, int[] StatDefIDs);
        void PersistEntities(string progressLoaderID);
        IDataPointBuckets GetDataPointBuckets(int hostID, DateTime startTime, DateTime endTime, long ticksPerPoint, bool includeJitter);
        IComment GetComment(DateTime date, double maxDiffMinutes);
        IHostEvents GetHostEvents(int hostID);
        void ReResolveDnsName(int hostID);
        void RenameHost(int hostID, string newName);
        event Action<string> UINotice;
        string GetCsvString(bool wideFormat, string dateFormat, long focusDateStart, long focusDateEnd);
        void ProcessSampleSetAggregation(ProgressInfo progressInfo = null);
        /// <summary>The server collector behind this contract; null through a client proxy.</summary>
        CoreLib.ViewInvoker HardCollector => this as CoreLib.ViewInvoker;
        /// <summary>
        /// Returns exactly what HardCollector returns, so the same null case applies.
        /// </summary>
        CoreLib.ViewInvoker GetCollector() => HardCollector;
    }

    /// <summary>
    /// Backed by a byte, so Local, Magneto and Sentinel are 0, 1 and 2, and default(CollectorMode)
    /// is Local.
    /// </summary>
    [Contract(1)]
    public enum CollectorMode : byte
    {
        Local,
        Magneto,
        Sentinel,
    }

    [Contract(1)]
    public enum CollectorAction
    {
        Initialized,
        Started,
        Paused,
        Closed,
    }

    /// <summary>
    /// Uninitialized is 0 and is therefore the value of any status that was never assigned.
    /// AdminPaused is a separate state from Paused.
    /// </summary>
    [Contract(1)]
    public enum CollectorStatus
    {
        Uninitialized,
        Closed,
        Running,
        Paused,
        AdminPaused,
    }

    /// <summary>
    /// Off is 0, so an unset mode means dynamic DNS is off.
    /// </summary>
    [Contract(1)]
    public enum DynamicDnsMode
    {
        Off,
        Auto,
    }
}
