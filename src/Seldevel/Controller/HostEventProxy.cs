/*
 * Local proxy for host events. Adding or removing a TraceHop or HostNameChanged handler does not
 * store the delegate; it passes it to the Remotable base SubscribeEvent or UnsubscribeEvent under
 * a fixed key for each event. The implicit conversion from BuilderHelper builds a new proxy that
 * carries over the service's ContractID and HostID.
 */
using CoreLib;
using Newtonsoft.Json;
using Remoting;
using Seldevel.Model;
using Seldevel.Persistence;

namespace Seldevel.Controller
{
    [ConstructClass( ConstructType.LocalOnly )]
    public class HostEventProxy : Remotable, IHostEvents
    {
        public HostEventProxy()
        {

        }

        public event GroupScope TraceHop
        {
            add
            {
                base.SubscribeEvent( value, StubToken.NavigateCondition( 83794 ) );
            }

            remove
            {
                base.UnsubscribeEvent( value, StubToken.NavigateCondition( 83794 ) );
            }
        }

        public event HostNameResolvedHandler HostNameChanged
        {
            add
            {
                base.SubscribeEvent( value, StubToken.NavigateCondition( 81801 ) );
            }

            remove
            {
                base.UnsubscribeEvent( value, StubToken.NavigateCondition( 81801 ) );
            }
        }

        public int HostID { get; set; }

        public static implicit operator HostEventProxy( BuilderHelper hostEvents )
        {
            HostEventProxy license = new HostEventProxy();
            license.ContractID = hostEvents.ContractID;
            license.HostID = hostEvents.HostID;
            return license;
        }

        public static implicit operator BuilderHelper( HostEventProxy license )
        {
            return null;
        }

        /// <summary>
        /// Forwards to the Remotable base ContractID, so IHostEvents callers and the conversion
        /// share one value.
        /// </summary>
        string IHostEvents.ContractID { get => base.ContractID; set => base.ContractID = value; }
    }
}
