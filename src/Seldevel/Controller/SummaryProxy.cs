using System.Collections.Generic;
using System.Threading.Tasks;
using CoreLib;
using Newtonsoft.Json;
using Remoting;
using Seldevel.Model;

namespace Seldevel.Controller
{
    /// <summary>
    /// Client side of a summary (TreeNodeHelper). The summary's fixed facts travel with the proxy;
    /// everything else is asked of the server.
    /// </summary>
    [ConstructClass( ConstructType.LocalOnly )]
    public class SummaryProxy : Remotable, ISummary
    {
        public SummaryProxy()
        {
        }

        public event GroupScope TraceHopEvent
        {
            add { base.SubscribeEvent( value, nameof( ISummary.TraceHopEvent ) ); }
            remove { base.UnsubscribeEvent( value, nameof( ISummary.TraceHopEvent ) ); }
        }

        public event HostNameResolvedHandler HostNameResolved
        {
            add { base.SubscribeEvent( value, nameof( ISummary.HostNameResolved ) ); }
            remove { base.UnsubscribeEvent( value, nameof( ISummary.HostNameResolved ) ); }
        }

        public event FileService TargetHostChanged
        {
            add { base.SubscribeEvent( value, nameof( ISummary.TargetHostChanged ) ); }
            remove { base.UnsubscribeEvent( value, nameof( ISummary.TargetHostChanged ) ); }
        }

        public event SummaryChangedHandler SummaryChanged
        {
            add { base.SubscribeEvent( value, nameof( ISummary.SummaryChanged ) ); }
            remove { base.UnsubscribeEvent( value, nameof( ISummary.SummaryChanged ) ); }
        }

        public event SummaryRenamedHandler SummaryRenamed
        {
            add { base.SubscribeEvent( value, nameof( ISummary.SummaryRenamed ) ); }
            remove { base.UnsubscribeEvent( value, nameof( ISummary.SummaryRenamed ) ); }
        }

        public event MemoryStream CollectorConfigurationChanged
        {
            add { base.SubscribeEvent( value, nameof( ISummary.CollectorConfigurationChanged ) ); }
            remove { base.UnsubscribeEvent( value, nameof( ISummary.CollectorConfigurationChanged ) ); }
        }

        public event DiskContext CollectorStatusChanged
        {
            add { base.SubscribeEvent( value, nameof( ISummary.CollectorStatusChanged ) ); }
            remove { base.UnsubscribeEvent( value, nameof( ISummary.CollectorStatusChanged ) ); }
        }

        public event MemoryTree CollectorTraceIntervalChanged
        {
            add { base.SubscribeEvent( value, nameof( ISummary.CollectorTraceIntervalChanged ) ); }
            remove { base.UnsubscribeEvent( value, nameof( ISummary.CollectorTraceIntervalChanged ) ); }
        }

        public bool IsAllTargets { get; set; }

        public string UniqueID { get; set; }

        public int DbID { get; set; }

        [JsonIgnore]
        public List<ISummaryItem> Hosts
        {
            get { return DoRemoteFunction<List<ISummaryItem>>( nameof( Hosts ) ); }
            set { DoRemoteFunction( nameof( Hosts ), value ); }
        }

        [JsonIgnore]
        public string Name
        {
            get { return DoRemoteFunction<string>( nameof( Name ) ); }
            set { SetName( value ); }
        }

        [JsonIgnore]
        public string ConfigurationID
        {
            get { return DoRemoteFunction<string>( nameof( ConfigurationID ) ); }
            set { SetConfigID( value ); }
        }

        public void SetName( string newName )
        {
            DoRemoteFunction( nameof( SetName ), newName );
        }

        public void SetConfigID( string configID )
        {
            DoRemoteFunction( nameof( SetConfigID ), configID );
        }

        public Task SetConfigIDAsync( string configID )
        {
            return DoRemoteFunctionAsync( nameof( SetConfigIDAsync ), configID );
        }

        public void AddHost( string collectorID, int hostID )
        {
            DoRemoteFunction( nameof( AddHost ), collectorID, hostID );
        }

        public void RemoveHost( string collectorID, int hostID )
        {
            DoRemoteFunction( nameof( RemoveHost ), collectorID, hostID );
        }

        public void RemoveAllHostsFromSession( string sessionID )
        {
            DoRemoteFunction( nameof( RemoveAllHostsFromSession ), sessionID );
        }

        public bool AnyRequireEntireDataAggregation()
        {
            return DoRemoteFunction<bool>( nameof( AnyRequireEntireDataAggregation ) );
        }

        /// <summary>
        /// Carries the contract ID and the summary's fixed facts across.
        /// </summary>
        public static implicit operator SummaryProxy( TreeNodeHelper summary )
        {
            SummaryProxy proxy = new SummaryProxy();
            proxy.ContractID = summary.ContractID;
            proxy.UniqueID = summary.UniqueID;
            proxy.IsAllTargets = summary.IsAllTargets;
            proxy.DbID = summary.DbID;
            return proxy;
        }
    }
}
