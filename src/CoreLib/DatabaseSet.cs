/*
 * Keeps the per-host view state for a time-based latency graph and turns a collector's data
 * buckets into plot points. The state covers the visible window (right edge, period, plot point
 * count), the oldest and newest trace times, the maximum latency and highlight state, and setters
 * raise events only when a value really changes. QuoteActivator binds an instance to a collector
 * and host and hooks ViewChanged to HideDatabase, which signals an AutoResetEvent. The loop
 * started by DisposeToolbar wakes on that signal and calls ShowStore, which compares a PageService
 * snapshot with the last one and, if it differs, runs QuoteTemplate to fetch buckets and merge
 * them into bucketCache. TestFile and ListToolbox then read that cache under the same lock to
 * build plot points and gridlines, and Dispose unhooks everything and wakes the loop so it can
 * exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Settings;
using Seldevel.Licensing;

namespace CoreLib
{
    public partial class DatabaseSet : IDisposable
    {
        /// <summary>
        /// Signature of the loading-state callback: QuoteTemplate passes true before it fetches
        /// buckets and false after merging them, when the collector is not closed.
        /// </summary>
        public delegate void ConnectionCollection(bool isLoading);
        /// <summary>
        /// Signature of the view-change callback; it carries the current right edge and period and
        /// is raised by the ViewPeriod, ViewRightTime and PlotPointCount setters and by
        /// SelectGroup.
        /// </summary>
        public delegate void StreamService(DatabaseSet sender, DateTime ViewRightTime, TimeSpan ViewPeriod);
        /// <summary>
        /// Optional provider plugged into MaxLatencyProvider; when set, HideSymbol asks it for the
        /// maximum latency instead of reading MaxLatency.
        /// </summary>
        public delegate float Assembly(DatabaseSet tgViewModel);
        /// <summary>
        /// Built in QuoteActivator from this instance and the supplied tick settings.
        /// </summary>
        public StoreEventArgs TickMarks { get; private set; }
        private ActivatorLoader MainThread;
        public ActivatorLoader InvokeOnMainThread
        {
            get
            {
                return MainThread;
            }

            set
            {
                MainThread = value;
            }
        }

        /// <summary>
        /// Last PreferredName seen by IncreaseTextFile; comparing against it makes the hop event
        /// fire only when the name actually changes.
        /// </summary>
        private string previousHostName = string.Empty;
        private int hopNumber;
        /// <summary>
        /// Seeded straight from GraphTemporals in QuoteActivator, which raises no ViewChanged
        /// during setup.
        /// </summary>
        private TimeSpan viewPeriod;
        private DomainScope OnSampleCollectionError;
        private ConnectionCollection IsLoadingChanged;
        /// <summary>
        /// Every event in this class uses the same lock-free accessor: read the current delegate,
        /// build the combined one, and swap it in with CompareExchange. If another thread changed
        /// the field between the read and the swap, CompareExchange returns the newer value and the
        /// loop retries with it, so concurrent subscriptions are never lost. This event is raised
        /// by Check with any unexpected exception from the loading loop.
        /// </summary>
        public event DomainScope NavigateCondition
        {
            add
            {
                DomainScope onSampleCollectionError = this.OnSampleCollectionError;
                DomainScope a;
                do
                {
                    a = onSampleCollectionError;
                    DomainScope value2 = (DomainScope)Delegate.Combine(a, value);
                    onSampleCollectionError = Interlocked.CompareExchange(ref this.OnSampleCollectionError, value2, a);
                }
                while ((object)onSampleCollectionError != a);
            }
            // Delegate.Remove drops the last matching entry from the invocation list and leaves
            // the list unchanged when the handler was never added.
            remove
            {
                DomainScope onSampleCollectionError = this.OnSampleCollectionError;
                DomainScope a;
                do
                {
                    a = onSampleCollectionError;
                    DomainScope value2 = (DomainScope)Delegate.Remove(a, value);
                    onSampleCollectionError = Interlocked.CompareExchange(ref this.OnSampleCollectionError, value2, a);
                }
                while ((object)onSampleCollectionError != a);
            }
        }

        /// <summary>
        /// Subscribers learn when QuoteTemplate starts (true) and finishes (false) loading buckets.
        /// </summary>
        public event ConnectionCollection UpdateOutline
        {
            add
            {
                ConnectionCollection connectionCollection = this.IsLoadingChanged;
                ConnectionCollection a;
                do
                {
                    a = connectionCollection;
                    ConnectionCollection value2 = (ConnectionCollection)Delegate.Combine(a, value);
                    connectionCollection = Interlocked.CompareExchange(ref this.IsLoadingChanged, value2, a);
                }
                while ((object)connectionCollection != a);
            }
            remove
            {
                ConnectionCollection connectionCollection = this.IsLoadingChanged;
                ConnectionCollection a;
                do
                {
                    a = connectionCollection;
                    ConnectionCollection value2 = (ConnectionCollection)Delegate.Remove(a, value);
                    connectionCollection = Interlocked.CompareExchange(ref this.IsLoadingChanged, value2, a);
                }
                while ((object)connectionCollection != a);
            }
        }

        private Action AvailabilityChanged;
        /// <summary>
        /// Raised only through DisconnectRegistry.
        /// </summary>
        public event Action AllocateSolution
        {
            add
            {
                Action availabilityChanged = this.AvailabilityChanged;
                Action a;
                do
                {
                    a = availabilityChanged;
                    Action value2 = (Action)Delegate.Combine(a, value);
                    availabilityChanged = Interlocked.CompareExchange(ref this.AvailabilityChanged, value2, a);
                }
                while ((object)availabilityChanged != a);
            }
            remove
            {
                Action availabilityChanged = this.AvailabilityChanged;
                Action a;
                do
                {
                    a = availabilityChanged;
                    Action value2 = (Action)Delegate.Remove(a, value);
                    availabilityChanged = Interlocked.CompareExchange(ref this.AvailabilityChanged, value2, a);
                }
                while ((object)availabilityChanged != a);
            }
        }

        /// <summary>
        /// Receives the host id; raised at the end of QuoteTemplate after a successful merge while
        /// the collector is open.
        /// </summary>
        public delegate void GroupList(int hostID);
        private GroupList TraceBegan;
        public event GroupList RegisterPackage
        {
            add
            {
                GroupList traceBegan = this.TraceBegan;
                GroupList a;
                do
                {
                    a = traceBegan;
                    GroupList value2 = (GroupList)Delegate.Combine(a, value);
                    traceBegan = Interlocked.CompareExchange(ref this.TraceBegan, value2, a);
                }
                while ((object)traceBegan != a);
            }
            remove
            {
                GroupList traceBegan = this.TraceBegan;
                GroupList a;
                do
                {
                    a = traceBegan;
                    GroupList value2 = (GroupList)Delegate.Remove(a, value);
                    traceBegan = Interlocked.CompareExchange(ref this.TraceBegan, value2, a);
                }
                while ((object)traceBegan != a);
            }
        }

        /// <summary>
        /// Receives the hop number and host; raised by the HopNumber setter and by
        /// IncreaseTextFile.
        /// </summary>
        public delegate void SymbolLayout(int hopNumber, IHost host);

        /// <summary>
        /// Cached copy of the collector's comments, reloaded by IncreaseCommand and
        /// AttachConnection only when haveCurrentComments is set and refresh is requested.
        /// </summary>
        private IList<IComment> currentComments = new List<IComment>();
        /// <summary>
        /// Starts true so the first comment lookup loads from the collector; the Collector setter
        /// and PrintMemory set it again to mark the cache stale.
        /// </summary>
        private bool haveCurrentComments = true;
        /// <summary>
        /// Bucket cache shared by the loading thread and readers; every access locks on its
        /// captionInstance collection, whose entries are keyed by tick value and treated by the
        /// code as ordered oldest first.
        /// </summary>
        private MenuOptions bucketCache = new MenuOptions();
        /// <summary>
        /// Snapshot of the view parameters and cache extents from the last load; ShowStore skips a
        /// reload when a new snapshot does not differ from it.
        /// </summary>
        private PageService lastPartition = new PageService();

        private StreamService ViewChanged;
        /// <summary>
        /// The instance subscribes its own HideDatabase here in QuoteActivator, so any view change
        /// also wakes the loading loop.
        /// </summary>
        public event StreamService ExtractTemplate
        {
            add
            {
                StreamService viewChanged = this.ViewChanged;
                StreamService a;
                do
                {
                    a = viewChanged;
                    StreamService value2 = (StreamService)Delegate.Combine(a, value);
                    viewChanged = Interlocked.CompareExchange(ref this.ViewChanged, value2, a);
                }
                while ((object)viewChanged != a);
            }
            remove
            {
                StreamService viewChanged = this.ViewChanged;
                StreamService a;
                do
                {
                    a = viewChanged;
                    StreamService value2 = (StreamService)Delegate.Remove(a, value);
                    viewChanged = Interlocked.CompareExchange(ref this.ViewChanged, value2, a);
                }
                while ((object)viewChanged != a);
            }
        }

        /// <summary>
        /// Receives the current maximumLatency from UnregisterDrive whenever MaxLatency changes.
        /// </summary>
        public delegate void BitmapSite(float maxLatency);
        private BitmapSite MaxLatencyChanged;
        public event BitmapSite CloneFile
        {
            add
            {
                BitmapSite maxLatencyChanged = this.MaxLatencyChanged;
                BitmapSite a;
                do
                {
                    a = maxLatencyChanged;
                    BitmapSite value2 = (BitmapSite)Delegate.Combine(a, value);
                    maxLatencyChanged = Interlocked.CompareExchange(ref this.MaxLatencyChanged, value2, a);
                }
                while ((object)maxLatencyChanged != a);
            }
            remove
            {
                BitmapSite maxLatencyChanged = this.MaxLatencyChanged;
                BitmapSite a;
                do
                {
                    a = maxLatencyChanged;
                    BitmapSite value2 = (BitmapSite)Delegate.Remove(a, value);
                    maxLatencyChanged = Interlocked.CompareExchange(ref this.MaxLatencyChanged, value2, a);
                }
                while ((object)maxLatencyChanged != a);
            }
        }

        /// <summary>
        /// Receives the new value whenever MostRecentTime changes.
        /// </summary>
        public delegate void ControlConverter(DateTime mostRecentTime);
        private ControlConverter MostRecentTimeChanged;
        public event ControlConverter PrintAddin
        {
            add
            {
                ControlConverter mostRecentTimeChanged = this.MostRecentTimeChanged;
                ControlConverter a;
                do
                {
                    a = mostRecentTimeChanged;
                    ControlConverter value2 = (ControlConverter)Delegate.Combine(a, value);
                    mostRecentTimeChanged = Interlocked.CompareExchange(ref this.MostRecentTimeChanged, value2, a);
                }
                while ((object)mostRecentTimeChanged != a);
            }
            remove
            {
                ControlConverter mostRecentTimeChanged = this.MostRecentTimeChanged;
                ControlConverter a;
                do
                {
                    a = mostRecentTimeChanged;
                    ControlConverter value2 = (ControlConverter)Delegate.Remove(a, value);
                    mostRecentTimeChanged = Interlocked.CompareExchange(ref this.MostRecentTimeChanged, value2, a);
                }
                while ((object)mostRecentTimeChanged != a);
            }
        }

        /// <summary>
        /// This handler is raised by the HopNumber setter with the hop number cast to ushort and
        /// this instance as sender; a PlotPointCount change raises ViewChanged instead.
        /// </summary>
        private EventHandler<ushort> PlotPointCountChanged;
        public event EventHandler<ushort> RegisterTextFile
        {
            add
            {
                EventHandler<ushort> plotPointCountChanged = this.PlotPointCountChanged;
                EventHandler<ushort> a;
                do
                {
                    a = plotPointCountChanged;
                    EventHandler<ushort> value2 = (EventHandler<ushort>)Delegate.Combine(a, value);
                    plotPointCountChanged = Interlocked.CompareExchange(ref this.PlotPointCountChanged, value2, a);
                }
                while ((object)plotPointCountChanged != a);
            }
            remove
            {
                EventHandler<ushort> plotPointCountChanged = this.PlotPointCountChanged;
                EventHandler<ushort> a;
                do
                {
                    a = plotPointCountChanged;
                    EventHandler<ushort> value2 = (EventHandler<ushort>)Delegate.Remove(a, value);
                    plotPointCountChanged = Interlocked.CompareExchange(ref this.PlotPointCountChanged, value2, a);
                }
                while ((object)plotPointCountChanged != a);
            }
        }

        /// <summary>
        /// Raised only through IncreaseReference.
        /// </summary>
        private Action MaxLatencyAutoAdjusted;
        public event Action CleanComponent
        {
            add
            {
                Action availabilityChanged = this.MaxLatencyAutoAdjusted;
                Action a;
                do
                {
                    a = availabilityChanged;
                    Action value2 = (Action)Delegate.Combine(a, value);
                    availabilityChanged = Interlocked.CompareExchange(ref this.MaxLatencyAutoAdjusted, value2, a);
                }
                while ((object)availabilityChanged != a);
            }
            remove
            {
                Action availabilityChanged = this.MaxLatencyAutoAdjusted;
                Action a;
                do
                {
                    a = availabilityChanged;
                    Action value2 = (Action)Delegate.Remove(a, value);
                    availabilityChanged = Interlocked.CompareExchange(ref this.MaxLatencyAutoAdjusted, value2, a);
                }
                while ((object)availabilityChanged != a);
            }
        }

        /// <summary>
        /// Assigning a collector marks the comment cache stale so the next lookup reads comments
        /// from the new collector.
        /// </summary>
        private ICollector _collector;
        public ICollector Collector
        {
            get { return _collector; }
            set
            {
                _collector = value;
                haveCurrentComments = true;
            }
        }

        /// <summary>
        /// Raised with the hop number and host from the HopNumber setter and from IncreaseTextFile.
        /// </summary>
        private SymbolLayout AddOrSelectHopCalled;
        public event SymbolLayout CloseDialog
        {
            add
            {
                SymbolLayout addOrSelectHopCalled = this.AddOrSelectHopCalled;
                SymbolLayout a;
                do
                {
                    a = addOrSelectHopCalled;
                    SymbolLayout value2 = (SymbolLayout)Delegate.Combine(a, value);
                    addOrSelectHopCalled = Interlocked.CompareExchange(ref this.AddOrSelectHopCalled, value2, a);
                }
                while ((object)addOrSelectHopCalled != a);
            }
            remove
            {
                SymbolLayout addOrSelectHopCalled = this.AddOrSelectHopCalled;
                SymbolLayout a;
                do
                {
                    a = addOrSelectHopCalled;
                    SymbolLayout value2 = (SymbolLayout)Delegate.Remove(a, value);
                    addOrSelectHopCalled = Interlocked.CompareExchange(ref this.AddOrSelectHopCalled, value2, a);
                }
                while ((object)addOrSelectHopCalled != a);
            }
        }

        /// <summary>
        /// Raised only through GenerateStub with this instance.
        /// </summary>
        private Action<DatabaseSet> RedrawRequested;
        public event Action<DatabaseSet> EnableDirectory
        {
            add
            {
                Action<DatabaseSet> redrawRequested = this.RedrawRequested;
                Action<DatabaseSet> a;
                do
                {
                    a = redrawRequested;
                    Action<DatabaseSet> value2 = (Action<DatabaseSet>)Delegate.Combine(a, value);
                    redrawRequested = Interlocked.CompareExchange(ref this.RedrawRequested, value2, a);
                }
                while ((object)redrawRequested != a);
            }
            remove
            {
                Action<DatabaseSet> redrawRequested = this.RedrawRequested;
                Action<DatabaseSet> a;
                do
                {
                    a = redrawRequested;
                    Action<DatabaseSet> value2 = (Action<DatabaseSet>)Delegate.Remove(a, value);
                    redrawRequested = Interlocked.CompareExchange(ref this.RedrawRequested, value2, a);
                }
                while ((object)redrawRequested != a);
            }
        }

        /// <summary>
        /// Shared graph time settings supplied in QuoteActivator; they seed the view, give the
        /// label edges and hold the interaction mode.
        /// </summary>
        public GroupSet GraphTemporals { get; private set; }

        /// <summary>
        /// Gets the host being traced.
        /// </summary>
        public IHost Host { get; private set; }

        /// <summary>
        /// Gets the key for the host being traced. Keys combine the CollectorID and HostID.
        /// </summary>
        public string Key { get; private set; }

        /// <summary>
        /// Gets the effective license mode of the program.
        /// </summary>
        public LicenseStatusMode EffectiveMode { get; private set; }

        /// <summary>
        /// Asks the collector each time, so Collector must be assigned before this is read.
        /// </summary>
        public bool IsTracing
        {
            get { return (Collector.GetStatus() == CollectorStatus.Running); }
        }

        /// <summary>
        /// Gets a name to use to refer to the host.
        /// </summary>
        public string MostUsefulName
        {
            // PreferredName wins only when it exists and HostName differs from one fixed token;
            // otherwise a fixed token is returned when there is no host or when the helper check
            // on the IP address is true, else the helper's text for the IP address.
            get
            {
                // Prefer the PreferredName, but fall back to IP Address.
                if (this.Host != null && this.Host.PreferredName != null && this.Host.HostName != StubToken.NavigateCondition(3637))
                {
                    return this.Host.PreferredName;
                }

                return (this.Host == null || Utils.ComponentFactoryBitmapScope.NavigateCondition(this.Host.IPAddress)) ? StubToken.NavigateCondition(3670) : Utils.ComponentFactoryBitmapScope.CloneFile(this.Host.IPAddress);
            }
        }

        /// <summary>
        /// Setting the same value does nothing; a new value raises the ushort hop handler first and
        /// then the hop-and-host handler.
        /// </summary>
        public int HopNumber
        {
            get
            {
                return this.hopNumber;
            }

            set
            {
                if (value != this.hopNumber)
                {
                    this.hopNumber = value;
                    var plotPointCountChanged = this.PlotPointCountChanged;
                    if (plotPointCountChanged != null) 
                    {
                        plotPointCountChanged(this, (ushort)HopNumber);
                    }

                    var addOrSelectHopCalled = this.AddOrSelectHopCalled;
                    if (addOrSelectHopCalled != null)
                    {
                        addOrSelectHopCalled(this.HopNumber, this.Host);
                    }
                }
            }
        }

        /// <summary>
        /// Guards DisposeToolbar so at most one loading loop is started; nothing in this class
        /// clears it again.
        /// </summary>
        private bool isLoading;

        /// <summary>
        /// Callback asked on every read of JitterEnabled, so the flag always reflects the caller's
        /// current setting.
        /// </summary>
        private Func<bool> isJitterEnabled;
        public Func<bool> IsJitterEnabled
        {
            get
            {
                return isJitterEnabled;
            }

            set
            {
                isJitterEnabled = value;
            }
        }

        private Func<bool> isRouteGraphEnabled;
        public Func<bool> IsRouteGraphEnabled
        {
            get
            {
                return isRouteGraphEnabled;
            }

            set
            {
                isRouteGraphEnabled = value;
            }
        }

        public bool JitterEnabled
        {
            get
            {
                // With no callback assigned, jitter counts as disabled.
                return this.IsJitterEnabled?.Invoke() ?? false;
            }
        }

        public bool RouteGraphEnabled
        {
            get
            {
                return this.IsRouteGraphEnabled?.Invoke() ?? false;
            }
        }

        /// <summary>
        /// To be called when information about the host may change.
        /// </summary>
        public void IncreaseTextFile()
        {
            // Host must be set first; when PreferredName differs from the last seen name, the new
            // name is remembered and the hop event is raised with the current hop number.
            if (previousHostName != this.Host.PreferredName)
            {
                previousHostName = this.Host.PreferredName;
                AddOrSelectHopCalled?.Invoke(this.HopNumber, this.Host);
            }
        }

        /// <summary>
        /// Gets or sets the time period viewed.
        /// </summary>
        public TimeSpan ViewPeriod
        {
            get
            {
                return this.viewPeriod;
            }
            set
            {
                // The event passes ViewRightTime through its getter, so listeners get the current
                // UTC time while no right edge has been set.
                if (value != this.viewPeriod)
                {
                    this.viewPeriod = value;
                    ViewChanged?.Invoke(this, this.ViewRightTime, this.ViewPeriod);
                }
            }
        }

        private DateTime viewRightTime = DateTime.MinValue;
        /// <summary>
        /// Gets or sets the right side of the time period viewed.
        /// </summary>
        public DateTime ViewRightTime
        {
            get
            {
                // A right edge with zero ticks (the initial MinValue) means no fixed edge yet, so
                // the view follows the current UTC time on every read.
                return
                    (this.viewRightTime.Ticks <= 0)
                    ? DateTime.UtcNow
                    : this.viewRightTime;
            }
            set
            {
                // The comparison and the event use the backing field, so handlers of this call can
                // receive MinValue where the getter would return the current time.
                if (this.viewRightTime != value)
                {
                    this.viewRightTime = value;
                    ViewChanged?.Invoke(this, this.viewRightTime, this.ViewPeriod);
                }
            }
        }

        /// <summary>
        /// Gives just the period text while any graph edge is still a MinValue or MaxValue
        /// sentinel. Otherwise both edges are converted to local time and formatted by
        /// StoreEventArgs.RegisterPackage, then joined with the period and fixed separator tokens.
        /// </summary>
        public string GraphTimeLabel
        {
            get
            {
                if (GraphTemporals.TimeGraphLeftTime == DateTime.MinValue ||
                    GraphTemporals.TimeGraphLeftTime == DateTime.MaxValue ||
                    GraphTemporals.TimeGraphRightTime == DateTime.MinValue ||
                    GraphTemporals.TimeGraphRightTime == DateTime.MaxValue)
                {

                    return Seldevel.Utils.TimeSpanParser.ToDisplayString(ViewPeriod);
                }

                DateTime start = GraphTemporals.TimeGraphLeftTime.ToLocalTime();
                DateTime end = GraphTemporals.TimeGraphRightTime.ToLocalTime();

                // The day flag is set when the span exceeds one hour; a 90-minute span sets it, a
                // 45-minute span does not.
                bool day = ((end - start) > TimeSpan.FromHours(1));

                // The second argument says whether this edge falls within the last 24 hours of
                // local time.
                var startString = (string)(StoreEventArgs.RegisterPackage(start,
                    ((DateTime.Now - start) < TimeSpan.FromDays(1)), day));

                var endString = (string)(StoreEventArgs.RegisterPackage(end,
                    ((DateTime.Now - end) < TimeSpan.FromDays(1)), day));

                return MethodInvoker.NavigateCondition(new[] { Seldevel.Utils.TimeSpanParser.ToDisplayString(ViewPeriod), StubToken.NavigateCondition(3673), startString,
                    StubToken.NavigateCondition(1901), endString, StubToken.NavigateCondition(3678) });
            }
        }

        /// <summary>
        /// Clamps a proposed right edge so the view keeps to the trace's range. Example: ViewPeriod
        /// 10 min gives a 2 min allowance; with OldestPossibleTime 12:00 the earliest start is
        /// 11:58, so a right edge of 12:05 (start 11:55) becomes 12:08. A right edge at or past
        /// MostRecentTime is then pulled back to MostRecentTime, unless that time was never set,
        /// and this second clamp wins over the first.
        /// </summary>
        public DateTime InsertToolbar(DateTime rightTime)
        {
            var currentPartitionStartTime = rightTime - ViewPeriod;

            // Allow up to PercentageOfPeriodVisibleBeforeJump of the previous
            // view to scroll out to the left of the window before jumping back.
            long PercentageOfPeriodVisibleBeforeJump = (long)(ViewPeriod.Ticks * 0.2f);

            var earliestAllowedStartTime =
                OldestPossibleTime.AddTicks(-PercentageOfPeriodVisibleBeforeJump);
            if (currentPartitionStartTime < earliestAllowedStartTime)
            {
                rightTime = earliestAllowedStartTime + ViewPeriod;
            }

            if (rightTime >= MostRecentTime)
            {
                if (MostRecentTime != DateTime.MinValue)
                {
                    rightTime = MostRecentTime;
                }
            }
            return rightTime;
        }

        /// <summary>
        /// Leaves the childUserData mode for variableHeader with live scrolling on, then jumps the
        /// view to the newest data.
        /// </summary>
        public void BatchBuildServer()
        {
            if (GraphTemporals.InteractionMode == GroupSet.NetworkManager.childUserData)
            {
                GraphTemporals.InteractionMode = GroupSet.NetworkManager.variableHeader;
                GraphTemporals.IsLiveScrolling = true;
            }
            ToggleStore();
        }

        public void ToggleStore()
        {
            // Raises ViewChanged only when MostRecentTime differs from the current right edge.
            ViewRightTime = MostRecentTime;
        }

        /// <summary>
        /// Raises ViewChanged even when nothing changed, which also signals the loading loop;
        /// PrintMemory relies on this after comments change.
        /// </summary>
        public void SelectGroup()
        {
            ViewChanged?.Invoke(this, this.viewRightTime, this.ViewPeriod);
        }

        public DateTime ViewLeftTime
        {
            get
            {
                // The left edge is the right edge minus the period, for example 12:10 minus 10 min
                // gives 12:00.
                return (this.ViewRightTime == DateTime.MinValue) ? DateTime.MinValue
                    : this.ViewRightTime - this.ViewPeriod;
            }
        }

        /// <summary>
        /// Written directly in QuoteActivator from GraphTemporals.OldestTrace, or the right edge
        /// when that is unset; InsertToolbar uses it as the left scroll limit.
        /// </summary>
        private DateTime oldestPossibleTime = DateTime.MinValue;
        /// <summary>
        /// Gets or sets the oldest possible time a user can drag the graph to view.
        /// </summary>
        public DateTime OldestPossibleTime
        {
            get
            {
                return this.oldestPossibleTime;
            }
            set
            {
                this.oldestPossibleTime = value;
            }
        }

        /// <summary>
        /// MinValue means no data time is known yet; InsertToolbar skips its right clamp in that
        /// case.
        /// </summary>
        private DateTime mostRecentTime = DateTime.MinValue;
        /// <summary>
        /// Gets or sets the MostRecentTime from the trace.
        /// </summary>
        public DateTime MostRecentTime
        {
            get
            {
                return this.mostRecentTime;
            }
            set
            {
                // Listeners hear only real changes and receive the new value.
                if (mostRecentTime != value)
                {
                    mostRecentTime = value;
                    var mostRecentTimeChanged = this.MostRecentTimeChanged;
                    if (mostRecentTimeChanged != null)
                    {
                        mostRecentTimeChanged(value);
                    }
                }
            }
        }
        
        /// <summary>
        /// -1 marks that no width has been set; ShowStore does nothing while the count is not
        /// positive.
        /// </summary>
        private int plotPointCount = -1;
        public int PlotPointCount 
        { 
            get
            {
                return this.plotPointCount;
            }
            set
            {
                // values <= 0 are invalid.
                if ((value > 0) && (this.plotPointCount != value))
                {
                    this.plotPointCount = value;
                    ViewChanged?.Invoke(this, this.ViewRightTime, this.ViewPeriod);
                }
            }
        }

        /// <summary>
        /// Gets the position of this time, in plot points, from ViewLeftTime.
        /// </summary>
        /// <param name="time">The time to position.</param>
        /// <returns>Number of plot points from ViewLeftTime.</returns>
        public double Join(DateTime time)
        {
            // A zero-length window would divide by zero, so the position is reported as 0.
            if (this.ViewRightTime == this.ViewLeftTime)
            {
                return 0;
            }
            // Example: a 60 s window with 600 points puts a time 30 s after the left edge at 30 /
            // 60 × 600 = 300; times outside the window give values below 0 or above
            // PlotPointCount.
            return (time - this.ViewLeftTime).TotalSeconds
                / (this.ViewRightTime - this.ViewLeftTime).TotalSeconds * this.PlotPointCount;
        }

        /// <summary>
        /// Gets the number of ticks covered by a single plot point.
        /// </summary>
        public long TicksPerPoint
        {
            get
            {
                // Integer division drops the remainder: a 10 min period (6,000,000,000 ticks) over
                // 600 points gives 10,000,000 ticks, one second per point. Before PlotPointCount
                // is set the divisor is -1 and the result is negative.
                return this.ViewPeriod.Ticks / this.PlotPointCount;
            }
        }

        /// <summary>
        /// Optional override read by HideSymbol; a null value means the stored MaxLatency is used.
        /// </summary>
        public Assembly MaxLatencyProvider;

        /// <summary>
        /// Copies the field first so a concurrent reset to null cannot slip in between the check
        /// and the call.
        /// </summary>
        public float HideSymbol()
        {
            Assembly callback = this.MaxLatencyProvider;
            if (callback == null) {
                return this.MaxLatency;
            }
            return callback(this);
        }

        /// <summary>
        /// Sends the backing value to CloneFile subscribers; with none attached it returns at once.
        /// </summary>
        public void UnregisterDrive()
        {
            BitmapSite callback = this.MaxLatencyChanged;
            if (callback == null) {
                return;
            }
            callback(this.maximumLatency);
        }

        private float maximumLatency;
        /// <summary>
        /// Gets or sets the maximum latency in the graph.
        /// </summary>
        public float MaxLatency
        {
            get
            {
                return this.maximumLatency;
            }
            set
            {
                // Zero is rejected and an equal value ignored; any other change notifies
                // listeners. QuoteActivator writes -1 straight to the field, so that start value
                // raises no event.
                if ((this.maximumLatency != value) && (value != 0))
                {
                    this.maximumLatency = value;
                    this.UnregisterDrive();
                }
            }
        }

        private bool isHighlighted;
        /// <summary>
        /// Gets or sets a value indicating whether the host has been highlighted.
        /// </summary>
        public bool IsHighlighted
        {
            get
            {
                return this.isHighlighted;
            }
            // Raises FindNode with this instance only when the flag actually flips.
            set
            {
                if (isHighlighted != value)
                {
                    this.isHighlighted = value;
                    this.HighlightChanged?.Invoke(this);
                }
            }
        }

        private Action<DatabaseSet> HighlightChanged;
        public event Action<DatabaseSet> FindNode
        {
            add
            {
                Action<DatabaseSet> highlightChanged = this.HighlightChanged;
                Action<DatabaseSet> a;
                do
                {
                    a = highlightChanged;
                    Action<DatabaseSet> value2 = (Action<DatabaseSet>)Delegate.Combine(a, value);
                    highlightChanged = Interlocked.CompareExchange(ref this.HighlightChanged, value2, a);
                }
                while ((object)highlightChanged != a);
            }
            remove
            {
                Action<DatabaseSet> highlightChanged = this.HighlightChanged;
                Action<DatabaseSet> a;
                do
                {
                    a = highlightChanged;
                    Action<DatabaseSet> value2 = (Action<DatabaseSet>)Delegate.Remove(a, value);
                    highlightChanged = Interlocked.CompareExchange(ref this.HighlightChanged, value2, a);
                }
                while ((object)highlightChanged != a);
            }
        }

        /// <summary>
        /// Builds the key from the collector id, a fixed separator token and the host id;
        /// QuoteActivator uses it to fill Key.
        /// </summary>
        public static string ClearSymbol(string collectorId, int hostId)
        {
            return collectorId + StubToken.NavigateCondition(3681) + hostId;
        }

        /// <summary>
        /// Host-name handler; it refreshes the hop event only while the collector still returns a
        /// host for the reported id.
        /// </summary>
        private void DeleteActivity(IHostNameResolutionArgs args)
        {
            if (this.Collector.GetHost(args.HostID) != null)
            {
                this.IncreaseTextFile();
            }
        }

        /// <summary>
        /// Kept so Dispose can detach from the same host-events object that QuoteActivator
        /// subscribed to.
        /// </summary>
        private IHostEvents _hosteEvents;

        /// <summary>
        /// Collector is assigned first because the next lines subscribe through it. The view fields
        /// are written to backing fields, so no ViewChanged fires during setup, and HideDatabase is
        /// subscribed last for the same reason. maximumLatency starts at -1 so the first positive
        /// maximum found by TestFile is always larger and gets stored.
        /// </summary>
        public void QuoteActivator(ICollector collector, Seldevel.Model.IHost host, ToolboxSet tickSettings, GroupSet graphTemporals,
            Seldevel.Licensing.LicenseStatusMode effectiveMode)
        {
            this.Collector = collector;
            this._hosteEvents = this.Collector.GetHostEvents(host.HostID);
            this._hosteEvents.HostNameChanged += new HostNameResolvedHandler(this.DeleteActivity);
            this.Collector.CommentsChanged += new BitmapCollection(this.PrintMemory);
            this.EffectiveMode = effectiveMode;
            this.TickMarks = new StoreEventArgs(this, tickSettings);

            this.GraphTemporals = graphTemporals;
            this.viewRightTime = GraphTemporals.TimeGraphRightTime;
            this.viewPeriod = GraphTemporals.TimeGraphPeriod;

            this.Key = ClearSymbol(collector.CollectorID,
                host.HostID);
            this.Host = host;

            this.maximumLatency = -1;
            // Falls back to the right edge through its getter, which gives the current UTC time
            // when the graph has no right edge either.
            this.oldestPossibleTime =
                (GraphTemporals.OldestTrace != DateTime.MinValue) ?
                    GraphTemporals.OldestTrace
                : this.ViewRightTime;
            this.mostRecentTime =
                (GraphTemporals.MostRecentTrace != DateTime.MinValue) ?
                    GraphTemporals.MostRecentTrace
                : this.ViewRightTime;

            this.ViewChanged += new StreamService(this.HideDatabase);

        }
        
        /// <summary>
        /// The arguments are ignored; any view change only signals the loading loop to run.
        /// </summary>
        private void HideDatabase(DatabaseSet sender, DateTime rightTime, TimeSpan period)
        {
            this.ReplaceStub();
        }

        /// <summary>
        /// Starts the loading loop once; LongRunning asks the task scheduler for a dedicated
        /// thread, since the loop blocks on WaitOne for the instance's lifetime.
        /// </summary>
        public void DisposeToolbar()
        {
            if (!this.isLoading)
            {
                this.isLoading = true;
                Task.Factory.StartNew(this.Check, TaskCreationOptions.LongRunning);
            }
        }

        /// <summary>
        /// A comment change marks the cache stale and forces a view-changed round so listeners and
        /// the loading loop react.
        /// </summary>
        private void PrintMemory(ICommentChangeArgs args)
        {
            this.haveCurrentComments = true;
            this.SelectGroup();
        }

        public void GenerateStub()
        {
            Action<DatabaseSet> redrawRequested = this.RedrawRequested;
            if (redrawRequested != null)
            {
                redrawRequested(this);
            }
        }

        public void IncreaseReference()
        {
            this.MaxLatencyAutoAdjusted?.Invoke();
        }

        /// <summary>
        /// Starts signalled so the loop does one load at once. An AutoResetEvent wakes one waiter
        /// per signal and stays set until consumed, so several view changes before the loop waits
        /// collapse into one reload.
        /// </summary>
        private AutoResetEvent contentsChangedEvent = new AutoResetEvent(true);
        /// <summary>
        /// Cancelled only in Dispose; Check reads it after each wake.
        /// </summary>
        private CancellationTokenSource cancelSource = new CancellationTokenSource();

        /// <summary>
        /// Signals the loading loop; the return value of Set is not used.
        /// </summary>
        public void ReplaceStub()
        {
            bool setCalled = this.contentsChangedEvent.Set();
        }
        
        /// <summary>
        /// Takes the snapshot and the range request under the cache lock so both describe the same
        /// cache state. The PageService holds the cache extents and every view input, and
        /// bucketCache.UpdateOutline returns the ContextHelper whose Start and End ticks
        /// QuoteTemplate fetches.
        /// </summary>
        private Tuple<ContextHelper, PageService> EnablePage()
        {
            lock (this.bucketCache.captionInstance)
            {
                var newPartition = new PageService
                {
                    OldestContained = this.bucketCache.OldestContained,
                    NewestContained = this.bucketCache.NewestContained,
                    ViewLeftTicks = this.ViewLeftTime.Ticks,
                    ViewRightTicks = this.ViewRightTime.Ticks,
                    TicksPerPoint = this.TicksPerPoint,
                    OldestPossibleTicks = this.OldestPossibleTime.Ticks,
                    MostRecentTicks = this.MostRecentTime.Ticks,
                    PlotPointCount = this.PlotPointCount,
                    ViewPeriod = this.ViewPeriod,
                    JitterEnabled = this.JitterEnabled,
                    RouteGraphEnabled = this.RouteGraphEnabled,
                };
                return Tuple.Create(
                    bucketCache.UpdateOutline(this.ViewPeriod, this.PlotPointCount, this.JitterEnabled, this.RouteGraphEnabled,
                        this.ViewLeftTime, this.ViewRightTime, this.OldestPossibleTime, this.MostRecentTime, this.TicksPerPoint),
                    newPartition);
            }
        }

        private Tuple<ContextHelper, PageService> SearchPane()
        {
            // Waits at most six seconds for EnablePage, so a long-held cache lock cannot stall the
            // loop forever.
            return this.CloseStream<Tuple<ContextHelper, PageService>>(this.EnablePage, TimeSpan.FromSeconds(6));
        }

        /// <summary>
        /// Runs the work with a time limit; throws TimeoutException when it has not finished in time.
        /// </summary>
        private T CloseStream<T>(Func<T> work, TimeSpan timeout)
        {
            // Blocks the caller until the work finishes or fails; GetAwaiter().GetResult()
            // rethrows the original exception instead of wrapping it in an AggregateException.
            return Utils.ToolboxLoaderBitmapScope.NavigateCondition(work, timeout, CancellationToken.None).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Fetches and merges new buckets when the view or cache extents changed. Without force a
        /// timeout abandons this round; with force it moves on to the forced path.
        /// </summary>
        public void ShowStore(bool force)
        {
            if (this.PlotPointCount <= 0)
            {
                return;
            }

            // MenuStack.captionInstance is the start value that the forced path checks with
            // ReferenceEquals.
            var range = MenuStack.captionInstance;
            try
            {
                range = this.SearchPane();
            }
            catch (TimeoutException)
            {
                if (!force)
                {
                    return;
                }
            }

            if (range != null)
            {
                var ctxt = range.Item1;
                var newPartition = range.Item2;
                // Nothing is loaded when the context's UpdateOutline reports true, when the
                // requested range is empty or reversed (Start >= End), or when the new snapshot
                // matches lastPartition (NavigateCondition returns true only when some field
                // differs).
                if (ctxt.UpdateOutline() || ctxt.Start >= ctxt.End || !lastPartition.NavigateCondition(newPartition))
                {
                    return;
                }
                this.QuoteTemplate(ctxt, newPartition);
                // lastPartition moves forward only after a load, with the extents QuoteTemplate
                // stored in the partition, so the next comparison sees the merged cache.
                lastPartition = newPartition;
            }
            else if (object.ReferenceEquals(range, MenuStack.captionInstance) && force)
            {
                lock (bucketCache.captionInstance)
                {
                    bucketCache.NavigateCondition();
                    range = EnablePage();
                }
                this.QuoteTemplate(range.Item1, range.Item2);
                lastPartition = range.Item2;
            }
        }

        /// <summary>
        /// Body of the loading loop: each wake runs one unforced ShowStore until cancellation or a
        /// closed collector ends it. StubStream and OperationCanceledException end it quietly; any
        /// other exception goes to NavigateCondition subscribers and also ends it, and isLoading
        /// stays true, so DisposeToolbar will not start it again.
        /// </summary>
        private void Check()
        {
            Utils.FunctionSiteBitmapScope.NavigateCondition(StubToken.NavigateCondition(3684));
            try
            {
                while (true)
                {
                    // Waits with no timeout; Dispose sets the event after cancelling so this
                    // returns and the check below ends the loop.
                    bool coalesceSuccess = this.contentsChangedEvent.WaitOne();
                    if (cancelSource.IsCancellationRequested ||
                        this.Collector.GetStatus() == CollectorStatus.Closed)
                    {
                        break;
                    }
                    this.ShowStore(false);
                }
            }
            catch (StubStream)
            {
                // Time to go.
            }
            catch (OperationCanceledException)
            {
                // Time to go.
            }
            catch (Exception e)
            {
                if (this.OnSampleCollectionError != null)
                {
                    this.OnSampleCollectionError(e);
                }
            }
        }

        /// <summary>
        /// Fetches buckets for the context's range and merges them into bucketCache. A guard zone
        /// of five view periods on each side bounds what the cache keeps; a request reaching past
        /// it is replaced by a tighter range and the cache is rebuilt. The fetch runs outside the
        /// lock and only the merge holds it, so readers are blocked just for the merge.
        /// </summary>
        private void QuoteTemplate(ContextHelper context, PageService partition)
        {
            var viewPortionChanging = this.IsLoadingChanged;
            if (viewPortionChanging != null)
            {
                viewPortionChanging(true);
            }

            var requestedCoverageStart = new DateTime(context.Start, DateTimeKind.Utc);
            var requestedCoverageEnd = new DateTime(context.End, DateTimeKind.Utc);

            // Example: a 10 min view from 12:00 to 12:10 gives 50 min guards, so cached entries
            // between 11:10 and 13:00 may be kept.
            long guardZone = partition.ViewPeriod.Ticks * 5;
            long viewLeftGuardTicks = partition.ViewLeftTicks - guardZone;
            var viewRightGuardTicks = partition.ViewRightTicks + guardZone;

            // A closed collector stops the load before any fetch.
            if (this.Collector.GetStatus() == CollectorStatus.Closed) {
                return;
            }

            var need_remove = false;
            if (requestedCoverageStart.Ticks < viewLeftGuardTicks
                || requestedCoverageEnd.Ticks > viewRightGuardTicks)
            {
                need_remove = true;
                // The new margin is one fifth of the view width rounded down to whole points: a 10
                // min width gives 2 min (1,200,000,000 ticks), a multiple of 10,000,000 ticks per
                // point, so 12:00–12:10 is fetched as 11:58–12:12.
                long newGuardZone =
                    (partition.ViewRightTicks - partition.ViewLeftTicks)
                    / 5;
                newGuardZone -= newGuardZone % partition.TicksPerPoint;

                requestedCoverageStart = new DateTime(partition.ViewLeftTicks - newGuardZone);
                requestedCoverageEnd = new DateTime(partition.ViewRightTicks + newGuardZone);

                // The cache will be cleared below, so the recorded extents are reset to match.
                partition.NewestContained = long.MinValue;
                partition.OldestContained = long.MinValue;
            }

            // The bucket set is disposed when the merge ends; a null result is allowed and skips
            // the merge.
            using (var cache = this.Collector.GetDataPointBuckets(this.Host.HostID,
                requestedCoverageStart, requestedCoverageEnd, partition.TicksPerPoint,
                partition.JitterEnabled))
            {
                lock (this.bucketCache.captionInstance)
                {
                    // A clear is needed after an out-of-guard request and when point count, period
                    // or jitter mode differ from what the cache was built with, since old buckets
                    // would not line up with new points.
                    if (need_remove || (this.bucketCache.PlotPointCount != partition.PlotPointCount)
                        || (this.bucketCache.ViewPeriod != partition.ViewPeriod)
                        || (this.bucketCache.JitterEnabled != partition.JitterEnabled))
                    {
                        // If anything of consequence changed, just clear everything
                        // and start over.
                        this.bucketCache.NavigateCondition();
                    }
                    else
                    {
                        int itemsRemoved = 0;
                        int trailingItemsRemoved = 0;
                        // p is the newest entry at or before the left guard; trimming stops there
                        // so the first visible point still has a bucket that began before it.
                        var p = EnumerableExtensions.MaxBy(
                            bucketCache.captionInstance.Where(entry => entry.Key <= viewLeftGuardTicks),
                            entry => entry.Key);
                        while (bucketCache.captionInstance.Count > 0 && bucketCache.captionInstance.Keys[0] < viewLeftGuardTicks)
                        {
                            if (bucketCache.captionInstance.Keys[0] == p.Key)
                            {
                                break;
                            }
                            bucketCache.captionInstance.RemoveAt(0);
                            ++itemsRemoved;
                        }
                        // Trailing entries past the right guard are dropped with no such entry
                        // kept.
                        while (bucketCache.captionInstance.Count > 0 && bucketCache.captionInstance.Keys[bucketCache.captionInstance.Count - 1] > viewRightGuardTicks)
                        {
                            this.bucketCache.captionInstance.RemoveAt(bucketCache.captionInstance.Count - 1);
                            ++trailingItemsRemoved;
                        }
                    }

                    if (cache != null)
                    {
                        foreach (var dataPoint in cache.Points)
                        {
                            var d = dataPoint;
                            long ticksFromStart = partition.TicksPerPoint * d.UnitNumber;
                            // Each point's key is computed by PartitionEditor.NavigateCondition
                            // from the end of the requested range and an offset of UnitNumber ×
                            // TicksPerPoint.
                            var timestamp = PartitionEditor.NavigateCondition(requestedCoverageEnd,
                                TimeSpan.FromTicks(ticksFromStart));

                            // Assigning by key replaces any cached bucket with the same tick key,
                            // so a reload overwrites older data instead of duplicating it.
                            bucketCache.captionInstance[timestamp.Ticks] = d;
                        }
                    }

                    // The extents saved in the partition become the cache extents lastPartition is
                    // compared against; an empty cache gives MinValue for both.
                    partition.OldestContained = bucketCache.captionInstance.Count == 0 ? long.MinValue : bucketCache.captionInstance.Keys[0];
                    partition.NewestContained = bucketCache.captionInstance.Count == 0 ? long.MinValue : bucketCache.captionInstance.Keys[bucketCache.captionInstance.Count - 1];

                    // The parameters used for this merge are recorded so the next call's clear
                    // test can spot a change.
                    this.bucketCache.RouteChangesEnabled = partition.RouteGraphEnabled;
                    this.bucketCache.JitterEnabled = partition.JitterEnabled;
                    this.bucketCache.PlotPointCount = partition.PlotPointCount;
                    this.bucketCache.ViewPeriod = partition.ViewPeriod;
                }


                // Don't report on view being constructed if it's complete.
                if (this.Collector.GetStatus() != CollectorStatus.Closed)
                {
                    if (this.IsLoadingChanged != null)
                    {
                        this.IsLoadingChanged(false);
                    }

                    // TraceBegan fires after the loading-false notice, and only while the
                    // collector is open.
                    var traceBegan = this.TraceBegan;
                    if (traceBegan != null)
                    {
                        traceBegan(this.Host.HostID);
                    }
                }
            }
        }

        /// <summary>
        /// Reused between TestFile calls and returned directly, so a caller's array is overwritten
        /// by the next call; it is reallocated only when the point count changes.
        /// </summary>
        private ProjectEventArgs[] temp_data;

        /// <summary>
        /// Builds the plot points for the current view from the cached buckets, right to left, all
        /// under the cache lock. An empty array comes back when the view has no right edge or the
        /// cache is empty. It also applies the rounded peak latency to MaxLatency, which can notify
        /// CloneFile subscribers.
        /// </summary>
        public ProjectEventArgs[] TestFile()
        {
            float max_latency = 0.0f;
            lock (bucketCache.captionInstance)
            {
                if (this.ViewRightTime == DateTime.MinValue || this.bucketCache.captionInstance.Count == 0)
                {
                    return new ProjectEventArgs[0];
                }
                // Indices run 0 to PlotPointCount + 1, so the last two points start at or just
                // past the right edge of the view.
                int numberOfPoints = this.PlotPointCount + 2;
                var extraPoints = this.PlotPointCount;
                if (temp_data == null || temp_data.Length != numberOfPoints)
                {
                    this.temp_data = new ProjectEventArgs[numberOfPoints];
                }
                // Reused points are reset; missing ones are created, so every slot holds a point.
                for (int i = 0; i < temp_data.Length; ++i)
                {
                    var p = temp_data[i];
                    if (p == null)
                    {
                        temp_data[i] = new ProjectEventArgs();
                    }
                    else
                    {
                        p.NavigateCondition();
                    }
                }
                long ticksPerPoint = this.TicksPerPoint;
                if (bucketCache.captionInstance.Keys.Count == 0)
                {
                    return this.temp_data;
                }

                // Starts at the rightmost point's left edge. A negative search result is taken as
                // the complement of the insertion index, so it turns into the first key above the
                // edge, clamped to the last key. Keys 100, 200, 300: edge 250 gives index 2 (key
                // 300); edge 350 gives 3, clamped to 2.
                long rightEdgeOfPoint = UncheckDialog(numberOfPoints - 1, ticksPerPoint);
                var search = MenuItemProvider.UpdateOutline(bucketCache.captionInstance.Keys, rightEdgeOfPoint);
                if (search < 0)
                {
                    search = ~search;
                    if (search == bucketCache.captionInstance.Keys.Count)
                    {
                        search--;
                    }
                }
                rightEdgeOfPoint = bucketCache.captionInstance.Keys[search];
                var entry = bucketCache.captionInstance.Values[search];
                int firstHop = -1;

                // Going left, search steps back while the previous key still reaches this point's
                // left edge, so entry is the earliest bucket whose key is at or after that edge.
                // When that key lies before the edge no bucket covers the point and it stays
                // empty.
                for (int i = numberOfPoints - 1; (i >= 0); --i)
                {
                    var point = this.temp_data[i];
                    var leftEdgeOfPoint = UncheckDialog(i, ticksPerPoint);
                    while ((search > 0)
                        && (bucketCache.captionInstance.Keys[search - 1] >= leftEdgeOfPoint))
                    {
                        --search;
                        entry = bucketCache.captionInstance.Values[search];
                        rightEdgeOfPoint = bucketCache.captionInstance.Keys[search];
                    }
                    if (rightEdgeOfPoint >= leftEdgeOfPoint)
                    {
                        // firstHop holds the index of a start-of-trace bucket that filled the
                        // point to the right; once a different bucket appears, that right-hand
                        // point is marked not participating and the marker cleared.
                        if ((firstHop > -1) && (firstHop != search)
                            && (i < (numberOfPoints - 1)))
                        {
                            this.temp_data[i + 1].HasNotParticipating = true;
                            firstHop = -1;
                        }

                        // The bucket starts at its key minus its Period; if that start lies after
                        // the point's left edge, the bucket covers only part of this point.
                        if (leftEdgeOfPoint < (rightEdgeOfPoint - entry.Period))
                        {
                            // Too late.
                            if (search == 0)
                            {
                                // With no older bucket the point is marked not participating and
                                // filled, and LatencyValue.NotMeasured is written into the cached
                                // entry itself.
                                point.HasNotParticipating = true;
                                entry.AverageLatency = LatencyValue.NotMeasured;
                                point.BucketNumber = i;
                                point.captionInstance = true;
                                continue;
                            }

                            if (entry.IsStartTrace)
                            {
                                point.HasNotParticipating = true;
                            }
                            else
                            {
                                // A partly covering bucket that is not a trace start gives only
                                // its first sample: the count is 1, and the lost count is 1 when
                                // that first latency is a lost value.
                                point.RouteBitMask = entry.RouteBitMask;
                                point.RouteHostLatencies = entry.RouteHostLatencies;
                                point.RouteHostSentCount = entry.RouteHostSentCount;
                                point.RouteHostLostCount = entry.RouteHostLostCount;

                                point.RouteLength = entry.RouteLength;
                                point.AverageLatency = entry.FirstLatency;
                                point.Jitter = entry.Jitter;
                                point.LatencyCount = 1;
                                point.LostPacketCount = (short)(LatencyValue.IsLost(entry.FirstLatency) ? 1 : 0);
                                point.HasNotParticipating = entry.FirstIsNotParticipating;
                            }

                            firstHop = -1;
                        }
                        else
                        {
                            // A bucket covering the whole point gives its aggregates, and a
                            // trace-start bucket leaves its index in firstHop for the next point
                            // to the left.
                            point.RouteBitMask = entry.RouteBitMask;
                            point.RouteLength = entry.RouteLength;
                            point.RouteHostLatencies = entry.RouteHostLatencies;
                            point.RouteHostSentCount = entry.RouteHostSentCount;
                            point.RouteHostLostCount = entry.RouteHostLostCount;
                            point.AverageLatency = entry.AverageLatency;
                            point.Jitter = entry.Jitter;
                            point.LatencyCount = entry.LatencyCount;
                            point.LostPacketCount = entry.LostPacketCount;
                            point.HasNotParticipating = entry.HasNotParticipating;
                            firstHop = entry.IsStartTrace ? search : -1;
                        }
                        point.LatencyMinimum = entry.LatencyMinimum;
                        point.LatencyMaximum = entry.LatencyMaximum;
                        point.BucketNumber = i;
                        point.captionInstance = true;

                        // max_latency follows the largest average latency among filled points and
                        // starts the rounding below.
                        if (point.AverageLatency > max_latency)
                        {
                            max_latency = point.AverageLatency;
                        }
                    }
                }

                // Each filled point gets a connector value: the lower of its neighbours' values
                // that are non-negative and below its own. Example: prev 5, point 9, next 3 gives
                // 5 from the left, then 3 replaces it because it is lower. The next neighbour wins
                // when the connector is NaN or the next value is lower, and for jitter the next
                // point must also have data.
                for (int i = 0; i < temp_data.Length; ++i)
                {
                    var point = this.temp_data[i];
                    if (point.captionInstance)
                    {
                        var next = i + 1 < temp_data.Length ? temp_data[i + 1] : null;
                        var prev = i > 0 ? temp_data[i - 1] : null;
                        if (prev != null && point.AverageLatency > prev.AverageLatency && prev.AverageLatency >= 0)
                        {
                            point.AverageLatencyConnector = prev.AverageLatency;
                        }
                        if (prev != null && point.Jitter > prev.Jitter && prev.Jitter >= 0)
                        {
                            point.JitterConnector = prev.Jitter;
                        }
                        if (next != null && point.AverageLatency > next.AverageLatency && next.AverageLatency >= 0
                            && (float.IsNaN(point.AverageLatencyConnector) ||
                            next.AverageLatency < point.AverageLatencyConnector))
                        {
                            point.AverageLatencyConnector = next.AverageLatency;
                        }
                        if (next != null && point.Jitter > next.Jitter && next.Jitter >= 0
                            && (float.IsNaN(point.JitterConnector) ||
                            next.Jitter < point.JitterConnector) && next.HasData)
                        {
                            point.JitterConnector = next.Jitter;
                        }
                    }
                }

                // Rounding up gives headroom: 0.137 becomes 0.14, 2.31 becomes 2.4, 7.2 becomes 8,
                // and 37 becomes ceil(3.7) × 10 + 10 = 50, so values of 10 and over always get at
                // least 10 added.
                if (max_latency < 0.2)
                { // 200 usec
                    max_latency = (float)Math.Ceiling(max_latency * 100) / 100;
                } else if (max_latency < 4)
                { // sub 4 msec
                    max_latency = (float)Math.Ceiling(max_latency * 10) / 10;
                } else if (max_latency < 10)
                { // up to 10 msec
                    max_latency = (float)Math.Ceiling(max_latency);
                }
                else {
                    max_latency = (float)Math.Ceiling(max_latency / 10) * 10 + 10;
                }
                // A larger peak always lifts MaxLatency; a smaller one lowers it only when more
                // than 15% below. From 50, a peak of 40 (20% lower) sets 40, while 45 (10% lower)
                // keeps 50.
                if (max_latency > this.MaxLatency)
                {
                    // Always update the top.
                    this.MaxLatency = max_latency;
                } else if ((this.MaxLatency - max_latency) / this.MaxLatency > 0.15) {
                    // Sharply reduce the top.
                    this.MaxLatency = max_latency;
                }

                return this.temp_data;
            }
        }

        /// <summary>
        /// The last result and the inputs that made it; the NaN starting values never compare
        /// equal, so the first call always computes.
        /// </summary>
        private XmlFileOptions latencyScale;
        private float lastScaleMaxLatency = float.NaN;
        private double lastScaleHeight = double.NaN;

        public XmlFileOptions ListToolbox(DisplaySettings displaySettings, double graphHeight)
        {
            float maxLatency = HideSymbol();
            if (lastScaleHeight == graphHeight && lastScaleMaxLatency == maxLatency)
            {
                return latencyScale;
            }
            lastScaleMaxLatency = maxLatency;
            lastScaleHeight = graphHeight;

            var heights = new List<float>();
            // One line per 30 px, capped at ten lines.
            double lineCount = graphHeight / 30;
            if (lineCount > 10)
            {
                lineCount = 10;
            }
            double increment = maxLatency / lineCount;
            // The rounded log gives an exponent with increment / 10^(exponent-1) between about 3.2
            // and 31.6; a mantissa under 10 is multiplied by 10 and the exponent lowered, so the
            // mantissa ends up two digits.
            int exponent = (int)Math.Round(Math.Log10(increment));
            int mantissa = (int)Math.Round(increment / Math.Pow(10, exponent - 1));
            if (mantissa < 10)
            {
                mantissa *= 10;
                exponent--;
            }

            // Snap the increment to a friendly step.
            if (mantissa <= 10)
            {
                mantissa = 10;
            }
            else if (mantissa <= 20)
            {
                mantissa = 20;
            }
            else if (mantissa <= 25)
            {
                mantissa = 25;
            }
            else if (mantissa <= 50)
            {
                mantissa = 50;
            }
            else if (mantissa <= 75)
            {
                mantissa = 75;
            }
            else
            {
                mantissa = 100;
            }

            // The snapped mantissa over 10 times 10^exponent restores the step: mantissa 50 with
            // exponent -2 gives 0.05.
            increment = Math.Round(mantissa / 10f, 2) * Math.Pow(10, exponent);
            lineCount = Math.Round(maxLatency / increment);
            // Spacing uses the unrounded line count, so the steps line up exactly with maxLatency
            // at the graph's top.
            double pixelsPerLine = graphHeight / (maxLatency / increment);
            for (int line = 1; line <= lineCount; line++)
            {
                float y = (float)(graphHeight - line * pixelsPerLine);
                if (y > 10)
                {
                    heights.Add(y);
                }
            }

            latencyScale = new XmlFileOptions
            {
                LatencyHeights = heights,
                LatencyIncrement = (float)increment,
            };
            // Steps below one get a format with enough decimals: starting from -exponent, decimals
            // grow until the step scaled by 10^decimals is whole, up to 10, and are placed between
            // fixed format tokens.
            if (exponent < 0)
            {
                int decimals = -exponent;
                while (Math.Round(increment * Math.Pow(10, decimals)) != increment * Math.Pow(10, decimals) && decimals < 10)
                {
                    decimals++;
                }
                latencyScale.FormatString = StubToken.NavigateCondition(3733) + decimals + StubToken.NavigateCondition(3742);
            }
            return latencyScale;
        }

        /// <summary>
        /// Rounds up: with left 0 and 10 ticks per point, tick 25 gives (25 + 9) / 10 = 3. For
        /// ticks before leftTicks, C# integer division truncates toward zero, so the result is not
        /// a true ceiling.
        /// </summary>
        public int CopyDatabase(long ticks, long leftTicks, long ticksPerPoint)
        {
            return (int)((ticks - leftTicks + ticksPerPoint - 1) / ticksPerPoint);
        }

        /// <summary>
        /// Rounds down for ticks at or after leftTicks: tick 25 with 10 ticks per point gives point
        /// 2; ticks just before the left edge also give 0 because division truncates toward zero.
        /// </summary>
        public int RemoveGroup(long ticks, long leftTicks, long ticksPerPoint)
        {
            return (int)((ticks - leftTicks) / ticksPerPoint);
        }

        public int RemoveGroup(long ticks)
        {
            return RemoveGroup(ticks, this.ViewLeftTime.Ticks, this.TicksPerPoint);
        }

        public int RemoveGroup(DateTime time)
        {
            return RemoveGroup(time.Ticks);
        }

        /// <summary>
        /// The int point is multiplied by a long, so the product is long and cannot overflow int.
        /// </summary>
        public DateTime ResolveStream(int point)
        {
            return this.ViewLeftTime + TimeSpan.FromTicks(point * this.TicksPerPoint);
        }

        public long UncheckDialog(int point)
        {
            return this.ViewLeftTime.Ticks + point * this.TicksPerPoint;
        }

        /// <summary>
        /// The left edge is adjusted by Utils.SolutionManagerBitmapScope.UpdateOutline using the
        /// given ticksPerPoint, while the offset uses this.TicksPerPoint; TestFile passes
        /// this.TicksPerPoint, so both agree there.
        /// </summary>
        public long UncheckDialog(int point, long ticksPerPoint)
        {
            return Utils.SolutionManagerBitmapScope.UpdateOutline(this.ViewLeftTime, ticksPerPoint).Ticks + point * this.TicksPerPoint;
        }

        /// <summary>
        /// Moves the graph into childUserData mode with a fixed focus time; BatchBuildServer is
        /// what leaves that mode.
        /// </summary>
        public void ClearTreeNode(DateTime focusTime)
        {
            GraphTemporals.InteractionMode = GroupSet.NetworkManager.childUserData;
            GraphTemporals.FocusRightTime = focusTime;
        }

        /// <summary>
        /// Drops cached buckets from the newest end while their key is at or after fromTime and
        /// reports whether any were removed; lastPartition is left unchanged.
        /// </summary>
        public bool RemoveClient(DateTime fromTime)
        {
            bool removed = false;
            lock (bucketCache.captionInstance)
            {
                while (bucketCache.captionInstance.Count > 0
                    && bucketCache.captionInstance.Keys[bucketCache.captionInstance.Count - 1] >= fromTime.Ticks)
                {
                    bucketCache.captionInstance.RemoveAt(bucketCache.captionInstance.Count - 1);
                    removed = true;
                }
            }
            return removed;
        }

        public IComment IncreaseCommand(DateTime time, double toleranceMinutes, bool refresh = true)
        {
            // Converts the minute count to a TimeSpan, so 1.5 means 90 seconds.
            return IncreaseCommand(time, TimeSpan.FromMinutes(toleranceMinutes), refresh);
        }

        /// <summary>
        /// Returns the first cached comment whose distance from time passes
        /// PackageDesigner.NavigateCondition against the tolerance, or
        /// NetworkLayout.captionInstance when none does. With refresh false, a stale cache is
        /// searched as it stands.
        /// </summary>
        public IComment IncreaseCommand(DateTime time, TimeSpan tolerance, bool refresh = true)
        {
            IComment found = NetworkLayout.captionInstance;
            if (this.haveCurrentComments & refresh)
            {
                this.currentComments = this.Collector.GetComments();
                this.haveCurrentComments = false;
            }
            foreach (var comment in this.currentComments)
            {
                if (PackageDesigner.NavigateCondition((time - comment.Date).Duration(), tolerance))
                {
                    found = comment;
                    break;
                }
            }
            return found;
        }

        /// <summary>
        /// Reloads the comment cache on the same terms as IncreaseCommand, then keeps only comments
        /// that SearchControl places within the current view.
        /// </summary>
        public List<IComment> AttachConnection(bool refresh = true)
        {
            if (this.haveCurrentComments & refresh)
            {
                this.currentComments = this.Collector.GetComments();
                this.haveCurrentComments = false;
            }
            return this.currentComments.Where(this.SearchControl).ToList();
        }

        /// <summary>
        /// Builds the hover text for one plot point, or null when the bucket number is out of range
        /// or the point has no data. TestFile runs first, so the points are recomputed and
        /// MaxLatency may change as a side effect. Index PlotPointCount is accepted because
        /// TestFile makes PlotPointCount + 2 points.
        /// </summary>
        public string RemoveMemory(DateTime time, int bucketNumber)
        {
            if (bucketNumber < 0 || bucketNumber > this.PlotPointCount)
            {
                return null;
            }

            ProjectEventArgs point = null;
            ProjectEventArgs[] points = this.TestFile();
            for (int i = 0; i < points.Length; i++)
            {
                if (points[i].BucketNumber == bucketNumber)
                {
                    point = points[i];
                    break;
                }
            }
            if (point == null || !point.HasData)
            {
                return null;
            }

            string separator = StubToken.NavigateCondition(1743);
            var text = new StringBuilder(StubToken.NavigateCondition(3745) + time.ToLocalTime() + StubToken.NavigateCondition(752));
            // A single sample shows just its latency and only when positive; several show count,
            // average, minimum and maximum rounded to two places; none shows a fixed message.
            if (point.LatencyCount == 1)
            {
                if (point.AverageLatency > 0)
                {
                    text.Append(string.Concat(new object[]
                    {
                        Environment.NewLine,
                        StubToken.NavigateCondition(3758),
                        Math.Round((double)point.AverageLatency, 2),
                        StubToken.NavigateCondition(3777),
                    }));
                }
            }
            else if (point.LatencyCount > 1)
            {
                text.Append(string.Concat(new object[]
                {
                    Environment.NewLine,
                    StubToken.NavigateCondition(3786),
                    point.LatencyCount,
                    Environment.NewLine,
                    StubToken.NavigateCondition(3823),
                    Math.Round((double)point.AverageLatency, 2),
                    StubToken.NavigateCondition(3777),
                    separator,
                    StubToken.NavigateCondition(3842),
                    Math.Round((double)point.LatencyMinimum, 2),
                    StubToken.NavigateCondition(3777),
                    separator,
                    StubToken.NavigateCondition(3853),
                    Math.Round((double)point.LatencyMaximum, 2),
                    StubToken.NavigateCondition(3777),
                }));
            }
            else
            {
                text.Append(Environment.NewLine + StubToken.NavigateCondition(3864));
            }

            // The loss percentage is added, rounded to two places, only when at least one packet
            // was lost.
            if (point.LostPacketCount > 0)
            {
                return text.Append(string.Concat(new object[]
                {
                    Environment.NewLine,
                    StubToken.NavigateCondition(3907),
                    Math.Round((double)point.LostPacketPc, 2),
                    StubToken.NavigateCondition(3934),
                })).ToString();
            }
            return text.ToString();
        }

        public void DisconnectRegistry()
        {
            this.AvailabilityChanged?.Invoke();
        }

        /// <summary>
        /// Removing new delegate instances works because delegate equality compares target and
        /// method. Cancellation comes before Set so the woken loop sees it and exits instead of
        /// loading once more.
        /// </summary>
        public void Dispose()
        {
            this._hosteEvents.HostNameChanged -= new HostNameResolvedHandler(this.DeleteActivity);
            this.Collector.CommentsChanged -= new BitmapCollection(this.PrintMemory);
            this.ViewChanged -= new StreamService(this.HideDatabase);
            this.cancelSource.Cancel();
            this.contentsChangedEvent.Set();
        }

        /// <summary>
        /// A comment matches when both helper checks against the view's right and left edges pass.
        /// </summary>
        private bool SearchControl(IComment comment)
        {
            return PageCollection.NavigateCondition(comment.Date, this.ViewRightTime)
                && ConditionResolver.NavigateCondition(comment.Date, this.ViewLeftTime);
        }

        /// <summary>
        /// Snapshot of the view inputs and cache extents that one load was based on.
        /// NavigateCondition returns true when any compared field differs; ViewPeriod is not
        /// compared, but a period change with the same right edge still shows up in ViewLeftTicks.
        /// </summary>
        public class PageService
        {
            long oldestContained;
            long newestContained;
            long viewLeftTicks;
            long viewRightTicks;
            long ticksPerPoint;
            long oldestPossibleTicks;
            long mostRecentTicks;
            int plotPointCount;
            TimeSpan viewPeriod;
            bool jitterEnabled;
            bool routeGraphEnabled;
            public long OldestContained
            {
                get
                {
                    return this.oldestContained;
                }

                set
                {
                    this.oldestContained = value;
                }
            }

            public long NewestContained
            {
                get
                {
                    return this.newestContained;
                }

                set
                {
                    this.newestContained = value;
                }
            }

            public long ViewLeftTicks
            {
                get
                {
                    return this.viewLeftTicks;
                }

                set
                {
                    this.viewLeftTicks = value;
                }
            }

            public long ViewRightTicks
            {
                get
                {
                    return this.viewRightTicks;
                }

                set
                {
                    this.viewRightTicks = value;
                }
            }

            public long TicksPerPoint
            {
                get
                {
                    return this.ticksPerPoint;
                }

                set
                {
                    this.ticksPerPoint = value;
                }
            }

            public long OldestPossibleTicks
            {
                get
                {
                    return this.oldestPossibleTicks;
                }

                set
                {
                    this.oldestPossibleTicks = value;
                }
            }

            public long MostRecentTicks
            {
                get
                {
                    return this.mostRecentTicks;
                }

                set
                {
                    this.mostRecentTicks = value;
                }
            }

            public int PlotPointCount
            {
                get
                {
                    return this.plotPointCount;
                }

                set
                {
                    this.plotPointCount = value;
                }
            }

            public TimeSpan ViewPeriod
            {
                get
                {
                    return this.viewPeriod;
                }

                set
                {
                    this.viewPeriod = value;
                }
            }

            public bool JitterEnabled
            {
                get
                {
                    return this.jitterEnabled;
                }

                set
                {
                    this.jitterEnabled = value;
                }
            }

            public bool RouteGraphEnabled
            {
                get
                {
                    return this.routeGraphEnabled;
                }

                set
                {
                    this.routeGraphEnabled = value;
                }
            }

            public bool NavigateCondition(PageService other)
            {
                return !(this.OldestContained == other.OldestContained
                    && this.NewestContained == other.NewestContained
                    && this.ViewLeftTicks == other.ViewLeftTicks
                    && this.ViewRightTicks == other.ViewRightTicks
                    && this.TicksPerPoint == other.TicksPerPoint
                    && this.OldestPossibleTicks == other.OldestPossibleTicks
                    && this.MostRecentTicks == other.MostRecentTicks
                    && this.PlotPointCount == other.PlotPointCount
                    && this.JitterEnabled == other.JitterEnabled
                    && this.RouteGraphEnabled == other.RouteGraphEnabled);
            }
        }

        /// <summary>
        /// Result of ListToolbox: gridline y positions, the latency step between them, and a format
        /// string that starts from a fixed token and is replaced for steps below one.
        /// </summary>
        public class XmlFileOptions
        {
            List<float> latencyHeights;
            float latencyIncrement;
            string formatString;
            public XmlFileOptions()
            {
                FormatString = StubToken.NavigateCondition(24603);
            }

            public List<float> LatencyHeights
            {
                get
                {
                    return latencyHeights;
                }

                set
                {
                    latencyHeights = value;
                }
            }

            public float LatencyIncrement
            {
                get
                {
                    return latencyIncrement;
                }

                set
                {
                    latencyIncrement = value;
                }
            }

            public string FormatString
            {
                get
                {
                    return formatString;
                }

                set
                {
                    formatString = value;
                }
            }
        }
    }

}
