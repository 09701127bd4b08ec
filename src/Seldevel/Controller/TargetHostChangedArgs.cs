/*
 * Event arguments marked LocalOnly that name a collector together with the host ID and IP address
 * of its target host.
 */
using Remoting;
using System.Net;
using Seldevel.Model;

namespace Seldevel.Controller
{
    [ConstructClass( ConstructType.LocalOnly )]
    public class TargetHostChangedArgs : ITargetHostChangedArgs
    {
        public TargetHostChangedArgs()
        {

        }

        public string CollectorID { get; set; }
        public int HostID { get; set; }
        public IPAddress IPAddress { get; set; }
    }
}
