using System;
using System.Collections.Generic;
using Seldevel.Model;

namespace CoreLib
{
    /// <summary>
    /// A route: the hosts of a trace by hop. The callers also call it RouteContext or TraceRoute.
    /// </summary>
    public class ContextEditor
    {
        private RouteHosts hosts;

        public ContextEditor()
        {
            hosts = new RouteHosts();
        }

        /// <summary>
        /// The first host stands at hop 1, the next at hop 2 and so on.
        /// </summary>
        public ContextEditor(ReferenceContext[] hostsByHop) : this()
        {
            for (int i = 0; i < hostsByHop.Length; i++)
                hosts[(ushort)(i + 1)] = hostsByHop[i];
        }

        public ContextEditor(RouteHosts hosts)
        {
            this.hosts = hosts;
        }

        public RouteHosts Hosts
        {
            get { return hosts; }
        }

        public long RouteID { get; set; }

        public long DbID { get; set; }

        public bool IsComplete { get; set; }

        /// <summary>
        /// How many samples refer to this route; DirectoryHelper counts it up and down.
        /// </summary>
        public int NavigateCondition { get; set; }

        /// <summary>
        /// A new, unfinished route with a copy of the given route's hosts.
        /// </summary>
        public static ContextEditor UpdateOutline(ContextEditor route)
        {
            return new ContextEditor(route.Hosts.Copy());
        }

        /// <summary>
        /// The hop at which the host with this ID is on the route (the key under which a trace of
        /// this route keeps the host's latency); false and 0 when the host is not on it.
        /// </summary>
        public bool AllocateSolution(int hostID, out ushort hopNumber)
        {
            foreach (KeyValuePair<ushort, ReferenceContext> hop in Hosts)
            {
                if (hop.Value != null && hop.Value.HostID == hostID)
                {
                    hopNumber = hop.Key;
                    return true;
                }
            }
            hopNumber = 0;
            return false;
        }
    }
}
