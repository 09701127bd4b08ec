/*
 * Event arguments marked LocalOnly for collector status events, carrying a collector ID, a
 * CollectorAction, the new status and a first-start flag.
 */
using Remoting;
using System;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Controller
{
    [ConstructClass( ConstructType.LocalOnly )]
    public class CollectorStatusEventArgs : ICollectorStatusEventArgs
    {
        public CollectorStatusEventArgs()
        {

        }

        public string CollectorID { get; set; }
        public CollectorAction Action { get; set; }
        public CollectorStatus NewStatus { get; set; }
        public bool FirstTimeStarted { get; set; }
    }
}
