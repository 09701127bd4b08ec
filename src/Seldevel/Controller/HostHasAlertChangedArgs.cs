/*
 * Event arguments marked LocalOnly that pair a host ID with a flag saying whether that host has an
 * alert.
 */
using Remoting;
using Seldevel.Model;

namespace Seldevel.Controller
{
    [ConstructClass( ConstructType.LocalOnly )]
    public class HostHasAlertChangedArgs : IHostHasAlertChangedArgs
    {
        public HostHasAlertChangedArgs()
        {

        }

        public int HostID { get; set; }
        public bool HasAlert { get; set; }
    }
}
