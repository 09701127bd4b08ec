using Newtonsoft.Json;
using Seldevel.Controller;
using Seldevel.Model;

namespace CoreLib
{
    /// <summary>
    /// One host of a TreeNodeHelper summary. The collector and the host's events stay on the
    /// server; only the IDs travel to clients.
    /// </summary>
    public class DriveSet : ISummaryItem
    {
        public string CollectorID { get; set; }

        public int HostID { get; set; }

        public int DbID { get; set; }

        [JsonIgnore]
        public ICollector Collector { get; set; }

        [JsonIgnore]
        public IHostEvents HostEvents { get; set; }
    }
}
