/*
 * Server-side source of host events, created with a host ID and a server transport.
 * AllocateSolution raises TraceHop and RegisterPackage raises HostNameChanged, each passing its
 * argument straight through and doing nothing when no handler is attached.
 */
using Remoting;
using Seldevel.Controller;
using Seldevel.Model;

namespace CoreLib
{
    /// <summary>
    /// HostEventProxy's implicit conversion from this class copies its ContractID and HostID.
    /// </summary>
    [HasSurrogateType( typeof( HostEventProxy ) )]
    public class BuilderHelper : RemotableService, IHostEvents
    {
        public event GroupScope TraceHop;

        public event HostNameResolvedHandler HostNameChanged;

        public BuilderHelper( int hostID, IServerTransport serverTransport ) : base( serverTransport, StubToken.NavigateCondition( 83771 ), false )
        {
            this.HostID = hostID;
        }

        public int HostID { get; set; }

        public void AllocateSolution( ITraceEventArgs args )
        {
            if( this.TraceHop != null )
            {
                this.TraceHop( args );
            }
        }

        public void RegisterPackage( IHostNameResolutionArgs args )
        {
            if( HostNameChanged != null )
            {
                this.HostNameChanged( args );
            }
        }

        string IHostEvents.ContractID { get => base.ContractID; set => base.ContractID = value; }
    }
}
