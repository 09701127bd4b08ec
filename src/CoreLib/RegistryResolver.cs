/*
 * Holds the state of one hop of a route: its host identity (host, hop number, address, display
 * name, endpoint flag), the latest stats snapshot, two layout components and a few display flags.
 * Most update methods store the new value and return whether something visible changed, so a
 * caller can redraw only when it gets true. Stats-backed properties read through Stats.StatDefs
 * and fall back to local fields or fixed defaults while Stats is null. A host switch through
 * NavigateCondition(hop, isEndpoint, host) resets the stats, and ExtractTemplate then installs a
 * new snapshot and its time range.
 */
using System;
using System.Net;
using System.Numerics;

using Seldevel.Controller;
using Seldevel.Model;

namespace CoreLib
{
    public class RegistryResolver
    {
        #region Private Members

        private IHost host;
        private int hop;
        private IRouteHostStat stats;
        private string configName = string.Empty;
        private string sentinelName = string.Empty;
        private CollectorStatus collectorStatus;
        private bool hasAlert;
        private bool routeChanged;
        private bool isEndPoint;
        private bool hasResponded;
        private ICollector collector;
        private IPAddress iP;
        private BigInteger iPInt;
        private string ipString;
        private string name = string.Empty;
        private float routeMaxLatency;
        private bool zeroSamplesInSet;
        private bool hasTimegraph;
        private DateTime startTime;
        private DateTime endTime;
        public ComponentInfo ComponentLayoutA;
        public ComponentInfo ComponentLayoutB;

        #endregion

        #region Ctor

        public RegistryResolver(int hop)
        {
            // IP is set through its property so that IPInt and IPString are computed for
            // IPAddress.None from the start; RouteMaxLatency starts as NaN until PrintAddin stores
            // a maximum.
            this.Hop = hop;
            this.IP = IPAddress.None;
            this.Name = "";
            this.RouteMaxLatency = float.NaN;
            this.HasResponded = false;
        }

        #endregion

        #region Properties

        public IHost Host { get { return host; } set { host = value; } }
        public int Hop { get { return hop; } set { hop = value; } }
        public IRouteHostStat Stats { get { return stats; } private set { stats = value; } }

        /// <summary>
        /// The getter uses the local field as the fallback argument to the StatDefs indexer, or
        /// returns the field directly when Stats is null; the setter keeps the field in step so the
        /// value survives a later Stats of null.
        /// </summary>
        public string ConfigName { get { return Stats?.StatDefs.ConfigName[Stats, configName] ?? configName; } set { configName = value; if (Stats != null) Stats.StatDefs.ConfigName[Stats, null] = value; } }
        public string SentinelName { get { return Stats?.StatDefs.SentinelName[Stats, sentinelName] ?? sentinelName; } set { sentinelName = value; if (Stats != null) Stats.StatDefs.SentinelName[Stats, null] = value; } }
        /// <summary>
        /// Unlike its neighbours, this getter passes Uninitialized rather than the local field to
        /// the indexer, so the field is returned only while Stats is null.
        /// </summary>
        public CollectorStatus CollectorStatus { get { return Stats?.StatDefs.CollectorStatus[Stats, Seldevel.Controller.CollectorStatus.Uninitialized] ?? collectorStatus; } set { collectorStatus = value; if (Stats != null) Stats.StatDefs.CollectorStatus[Stats, Seldevel.Controller.CollectorStatus.Uninitialized] = value; } }
        public bool HasAlert { get { return Stats?.StatDefs.HasAlert[Stats, hasAlert] ?? hasAlert; } set { hasAlert = value; if (Stats != null) Stats.StatDefs.HasAlert[Stats, false] = value; } }
        public bool RouteChanged { get { return Stats?.StatDefs.RouteChanged[Stats, routeChanged] ?? routeChanged; } set { routeChanged = value; if (Stats != null) Stats.StatDefs.RouteChanged[Stats, false] = value; } }
        /// <summary>
        /// Without stats the latency values read as NaN and the counts below read as 0.
        /// </summary>
        public float LastLatency { get { return Stats?.StatDefs.LastLatency[Stats, 0f] ?? float.NaN; } }
        public float Average { get { return Stats?.StatDefs.Average[Stats, 0f] ?? float.NaN; } }
        public float Minimum { get { return Stats?.StatDefs.Minimum[Stats, 0f] ?? float.NaN; } }
        public float Maximum { get { return Stats?.StatDefs.Maximum[Stats, 0f] ?? float.NaN; } }
        public float Jitter { get { return Stats?.StatDefs.Jitter[Stats, 0f] ?? float.NaN; } }
        public int TotalPacketCount { get { return Stats?.StatDefs.TotalPacketCount[Stats, 0] ?? 0; } }
        public int LostPacketCount { get { return Stats?.StatDefs.LostPacketCount[Stats, 0] ?? 0; } }
        public int GoodPacketCount { get { return TotalPacketCount - LostPacketCount; } }
        public int RouteLength { get { return Stats?.StatDefs.RouteLength[Stats, 0] ?? 0; } }
        public ICollector Collector { get { return collector; } set { collector = value; } }
        /// <summary>
        /// IPInt and IPString have private setters, so assigning IP is the only way they change,
        /// and they always derive from the current address.
        /// </summary>
        public IPAddress IP { get { return iP; } set { iP = value; IPInt = Utils.ComponentFactoryBitmapScope.AllocateSolution(iP); IPString = Utils.ComponentFactoryBitmapScope.CloneFile(iP); } }
        public BigInteger IPInt { get { return iPInt; } private set { iPInt = value; } }
        public string IPString { get { return ipString; } private set { ipString = value; } }
        public string Name { get { return name; } private set { name = value; } }
        public float RouteMaxLatency { get { return routeMaxLatency; } private set { routeMaxLatency = value; } }
        public bool ZeroSamplesInSet
        {
            get { return zeroSamplesInSet; }
            private set { zeroSamplesInSet = value; }
        }
        public bool HasTimegraph
        {
            get { return hasTimegraph; }
            set { hasTimegraph = value; }
        }
        public bool HasResponded { get { return hasResponded; } private set { hasResponded = value; } }
        public bool IsEndPoint { get { return isEndPoint; } private set { isEndPoint = value; } }
        public DateTime StartTime { get { return startTime; } private set { startTime = value; } }
        public DateTime EndTime { get { return endTime; } private set { endTime = value; } }
        /// <summary>
        /// Percentage of lost packets, e.g. 3 lost of 12 total gives 25; a total of 0 returns 0
        /// instead of dividing by zero.
        /// </summary>
        public float PacketLoss { get { return TotalPacketCount > 0 ? ((float)LostPacketCount / (float)TotalPacketCount) * 100f : 0; } }
        /// <summary>
        /// Host.IsEmpty() is evaluated only when some loss exists, because &amp;&amp; stops at a
        /// false left side.
        /// </summary>
        public bool ShouldDrawPacketLoss { get { return PacketLoss > 0 && !Host.IsEmpty(); } }

        #endregion

        #region Update Stats

        /// <summary>
        /// Updates the current HostEntry to represent the given host
        /// </summary>
        /// <returns>True if host has changed</returns>
        public bool NavigateCondition(int hop, bool isEndpoint, IHost host)
        {
            // A null host gets a fixed name from StubToken and, below, IPAddress.None as its
            // address.
            string name = host == null ? StubToken.NavigateCondition(3937) : host.PreferredName;
            // True when either host is null or the host IDs differ; only then is the cached stats
            // state reset.
            bool wasNull = this.Host == null || host == null || this.Host.HostID != host.HostID;
            // Must be computed before the assignments below overwrite the old values it compares
            // against; the address test runs only for a non-null host.
            bool hostChanged = this.IsEndPoint != isEndpoint || this.Hop != hop || (host != null && !Equals(IP, host.IPAddress)) || Name != name || this.Host != host;

            this.IsEndPoint = isEndpoint;
            this.Hop = hop;
            this.IP = host == null ? IPAddress.None : host.IPAddress;
            this.Name = name;
            this.Host = host;

            if (wasNull)
                UpdateOutline();

            return hostChanged;
        }

        /// <summary>
        /// Resets to the not-yet-responded state: the time range becomes DateTime.MinValue on both
        /// ends and existing stats are cleared, but the Stats object itself is kept.
        /// </summary>
        public void UpdateOutline()
        {
            HasResponded = false;
            CloseDialog(DateTime.MinValue, DateTime.MinValue);

            Stats?.ClearStats();
        }

        private int AllocateSolution(object x, object y)
        {
            // Nulls order before non-null values, and values of different types return -1 whatever
            // their order; any non-string value must be a boxed float for the cast below.
            if (x == null && y == null) return 0;
            if (x == null) return -1;
            if (y == null) return 1;
            if (x.GetType() != y.GetType()) return -1;

            if (x is string)
                return String.CompareOrdinal((string)x, (string)y);

            return RegisterPackage((float)x, (float)y);
        }

        private int RegisterPackage(float x, float y)
        {
            // Values within the ProjectHelper.pw tolerance count as equal, so tiny float
            // differences do not register as changes.
            if (LatencyValue.AreClose(x, y, ProjectHelper.pw))
                return 0;
            if (x > y)
                return 1;
            return -1;
        }

        /// <summary>
        /// Updates the last stats with the current ones
        /// </summary>
        /// <returns>If there is a change in the stats that should cause a visual change</returns>
        public bool ExtractTemplate(IRouteHostStat stats)
        {
            // Before the first response this is always true, and the && chain stops at
            // HasResponded so the old Stats is not read; afterwards any difference in packet
            // count, jitter, last, average, minimum or maximum latency, config name, collector
            // status or route length makes it true.
            bool hasChange =
                !(HasResponded && Stats.StatDefs.TotalPacketCount[Stats, 0] - stats.StatDefs.TotalPacketCount[stats, 0] == 0 &&
                RegisterPackage(Stats.StatDefs.Jitter[Stats, 0f], stats.StatDefs.Jitter[stats, 0f]) == 0 &&
                RegisterPackage(Stats.StatDefs.LastLatency[Stats, 0f], stats.StatDefs.LastLatency[stats, 0f]) == 0 &&
                RegisterPackage(Stats.StatDefs.Average[Stats, 0f], stats.StatDefs.Average[stats, 0f]) == 0 &&
                RegisterPackage(Stats.StatDefs.Minimum[Stats, 0f], stats.StatDefs.Minimum[stats, 0f]) == 0 &&
                RegisterPackage(Stats.StatDefs.Maximum[Stats, 0f], stats.StatDefs.Maximum[stats, 0f]) == 0 &&
                String.Compare(Stats.StatDefs.ConfigName[Stats, null], stats.StatDefs.ConfigName[stats, null], StringComparison.InvariantCulture) == 0 &&
                Stats.StatDefs.CollectorStatus[Stats, Seldevel.Controller.CollectorStatus.Uninitialized].CompareTo(stats.StatDefs.CollectorStatus[stats, Seldevel.Controller.CollectorStatus.Uninitialized]) == 0 &&
                Stats.StatDefs.RouteLength[Stats, 0].CompareTo(stats.StatDefs.RouteLength[stats, 0]) == 0);

            // These steps run after the comparison, which needs the old Stats still in place.
            this.HasResponded = true;
            // The shown time range is taken from the incoming stats.
            CloseDialog(stats.RangeStart, stats.RangeEnd);
            // A copy of the argument (a QueueManager) is stored, so the stored stats are always
            // this class's own object, never the caller's instance.
            this.Stats = ((QueueManager)stats).ExtractTemplate() as IRouteHostStat;

            return hasChange;
        }

        public bool CloneFile(ComponentInfo componentA, ComponentInfo componentB)
        {
            // Both components are compared with the same tolerance; a change in either one is
            // reported.
            bool changed = !ComponentInfo.NavigateCondition(this.ComponentLayoutA, componentA, ProjectHelper.pw) || !ComponentInfo.NavigateCondition(this.ComponentLayoutB, componentB, ProjectHelper.pw);

            // The new components are stored whether or not they changed.
            this.ComponentLayoutA = componentA;
            this.ComponentLayoutB = componentB;

            return changed;
        }

        public bool PrintAddin(float max)
        {
            // Compared with tolerance against the stored maximum, which is NaN before the first
            // call.
            bool changed = !LatencyValue.AreClose(max, RouteMaxLatency, ProjectHelper.pw);

            RouteMaxLatency = max;

            return changed;
        }

        public bool RegisterTextFile(bool newZeroSamplesInSet)
        {
            // Stores and reports true only on an actual change, so repeating the same value
            // returns false.
            if (ZeroSamplesInSet != newZeroSamplesInSet)
            {
                ZeroSamplesInSet = newZeroSamplesInSet;
                return true;
            }
            return false;
        }

        public bool CleanComponent(bool newHasTimegraph)
        {
            // Same store-and-report pattern as RegisterTextFile, for the timegraph flag.
            if (HasTimegraph != newHasTimegraph)
            {
                HasTimegraph = newHasTimegraph;
                return true;
            }
            return false;
        }

        #endregion

        #region Resolve Host

        /// <summary>
        /// Updates the current HostEntry with the given aliasName and hostName.
        /// </summary>
        /// <param name="aliasName">User defined host alias name</param>
        /// <param name="hostName">DNS name of a host</param>
        /// <returns>True if host has changed</returns>
        public bool NavigateCondition(string aliasName, string hostName)
        {
            // Writes into the shared Host object, so Host must be non-null; its PreferredName then
            // decides the display name.
            Host.AliasName = aliasName;
            Host.HostName = hostName;
            string newName = Host.PreferredName;
            bool hasChange = Name != newName;

            // Name is updated only when the preferred name differs, and only that difference makes
            // the method return true, even if alias or host name changed.
            if (hasChange)
            {
                Name = newName;
            }

            return hasChange;
        }

        /// <summary>
        /// Sets the current test start and end time
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        public void CloseDialog(DateTime start, DateTime end)
        {
            // UpdateOutline passes DateTime.MinValue for both ends, which marks the range as
            // unset.
            this.StartTime = start;
            this.EndTime = end;
        }

        #endregion
    }
}
