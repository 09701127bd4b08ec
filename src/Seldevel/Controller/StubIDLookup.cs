namespace Seldevel.Controller
{
    /// <summary>
    /// Member keys the collector proxy sends. A key is the name of the member on the collector
    /// service (the part after the interface name), which is what the remote side dispatches on.
    /// </summary>
    public static class StubIDLookup
    {
        public const string IAdminControl_AdminAppropriation = "AdminAppropriation";
        public const string ICollectorAggregation_ProcessSampleSetAggregation = "ProcessSampleSetAggregation";
        public const string ICollectorConfiguration_ConfigurationChanged = "ConfigurationChanged";
        public const string ICollectorConfiguration_GetConfigurationName = "GetConfigurationName";
        public const string ICollectorConfiguration_SetConfiguration = "SetConfiguration";
        public const string ICollector_EnsureSampleRangeLoaded = "EnsureSampleRangeLoaded";
        public const string ICollector_GetDataTemporals = "GetDataTemporals";
        public const string ICollector_GetHostEvents = "GetHostEvents";
        public const string ICollector_GetOriginalTargetWithAlias = "GetOriginalTargetWithAlias";
        public const string ICollector_GetSentinelName = "GetSentinelName";
        public const string ICollector_GetTargetHostAverageLatency = "GetTargetHostAverageLatency";
        public const string ICollector_SetTraceInterval = "SetTraceInterval";
        public const string ICollector_TargetHostChanged = "TargetHostChanged";
        public const string ICollector_UpdateComment = "UpdateComment";
        public const string ICommentMonitor_CommentsChanged = "CommentsChanged";
        public const string ICommentMonitor_GetComment = "GetComment";
        public const string ICommentMonitor_GetComments = "GetComments";
        public const string IDynamicDnsEvents_DynamicDnsModeChanged = "DynamicDnsModeChanged";
        public const string IDynamicDnsEvents_SetDynamicDnsMode = "SetDynamicDnsMode";
        public const string IExportService_GetCsvString = "GetCsvString";
        public const string IFileServer_RegisterTextFile = "RegisterTextFile";
        public const string IHopCache_GetHost = "GetHost";
        public const string IHopCache_RenameHost = "RenameHost";
        public const string IHostCollectorWatch_HostHasAlertChanged = "HostHasAlertChanged";
        public const string IHostCollectorWatch_SetHostHasAlert = "SetHostHasAlert";
        public const string IHostNameEvents_HostNameChanged = "HostNameChanged";
        public const string IHostNameService_FindHostByIP = "FindHostByIP";
        public const string IHostNameService_ReResolveDnsName = "ReResolveDnsName";
        public const string IPersistenceMonitor_HasBeenPersisted = "HasBeenPersisted";
        public const string IPersistenceMonitor_PersistEntities = "PersistEntities";
        public const string IPersistenceMonitor_PersistenceModeChanged = "PersistenceModeChanged";
        public const string IPersistenceMonitor_SetPersistenceMode = "SetPersistenceMode";
        public const string ITargetHop_GetTargetHost = "GetTargetHost";
        public const string ITargetHop_IsTracingFullRouteChanged = "IsTracingFullRouteChanged";
        public const string ITargetHop_IsTracingToFullRoute = "IsTracingToFullRoute";
        public const string ITargetHop_RequiresEntireRoute = "RequiresEntireDataAggregation";
        public const string ITargetHop_TraceIntervalChanged = "TraceIntervalChanged";
        public const string ITracing_AdjustRoute = "AdjustRoute";
        public const string ITracing_GetTraceInterval = "GetTraceInterval";
        public const string ITracing_SetTraceInterval = "SetTraceInterval";
        public const string ITracing_TraceHopEvent = "TraceHopEvent";
        public const string IWorkerControl_Pause = "Pause";
        public const string IWorkerControl_Start = "Start";
        public const string IWorkerControl_StatusChanged = "StatusChanged";
        public const string IWorkerControl_UINotice = "UINotice";
    }
}
