/*
 * Plain property bag grouping a DatabaseSet, a collector ID, a host ID and a time-graph-added
 * flag.
 */
namespace CoreLib
{
    public class ActionInvoker
    {
        public DatabaseSet NewTimeGraphVM { get; set; }
        public string CollectorID { get; set; }
        public int HostID { get; set; }
        public bool TimegraphAdded { get; set; }
    }
}
