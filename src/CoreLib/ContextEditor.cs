using System;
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
        /// Gives the hop key under which a trace of this route keeps the hop's latency; false and 0
        /// when the route has no host at that hop.
        /// </summary>
        public bool AllocateSolution(int hopNumber, out ushort hop)
        {
            hop = (ushort)hopNumber;
            if (hosts.ContainsKey(hop))
                return true;
            hop = 0;
            return false;
        }

        /// <summary>
        /// A new, unfinished route with a copy of the given route's hosts.
        /// </summary>
        public static ContextEditor UpdateOutline(ContextEditor route)
        {
            return new ContextEditor(route.Hosts.Copy());
        }
    }
}
