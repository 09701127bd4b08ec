/*
 * Keeps a lock-guarded list of DriveSet entries, each pairing a collector with one of its hosts,
 * and relays events from those collectors and their host event sources to subscribers of this
 * object's own events. Entries come in through RegisterPackage, which is called from the
 * constructor in all-targets mode, from AddHost and from the Started branch of OnCollectorStatus.
 * They leave through RemoveItem, which is reached from RemoveHost, RemoveAllHostsFromSession and
 * the Closed branch. Additions, removals, pauses and starts are announced through SummaryChanged,
 * tagged with UniqueID, whenever it has subscribers. Bulk work copies the matching entries inside
 * the lock and acts on the copy outside it, and Dispose empties the list and detaches the handlers
 * that registration attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MagHubShared;
using Newtonsoft.Json;
using Remoting;
using Utils;
using Seldevel.Controller;
using Seldevel.Model;

namespace CoreLib
{
    [HasSurrogateType(typeof(SummaryProxy))]
    public class TreeNodeHelper : RemotableService, ISummary, IDisposable
    {
        /// <summary>
        /// Holds one entry per registered collector/host pair. The list is also the lock object for
        /// every access to it in this class.
        /// </summary>
        private readonly List<DriveSet> hosts = new List<DriveSet>();
        /// <summary>
        /// Supplies collectors, collector lookups by ID and session lookups. Its
        /// CollectionStatusEvent is subscribed in the constructor when IsAllTargets is set, and
        /// unsubscribed in Dispose.
        /// </summary>
        private NetworkEventArgs controller;
        private bool isAllTargets;
        private string uniqueID;
        private int dbID;
        private string name;
        private string configurationID;
        /// <summary>
        /// These fields back the custom events below. Each add and remove swaps them with a
        /// compare-exchange loop, and the On* methods invoke them.
        /// </summary>
        private GroupScope traceHopHandler;
        private HostNameResolvedHandler hostNameResolvedHandler;
        private FileService targetHostChangedHandler;
        private SummaryChangedHandler summaryChangedHandler;
        private SummaryRenamedHandler summaryRenamedHandler;
        private MemoryStream configurationChangedHandler;
        private DiskContext statusChangedHandler;
        private MemoryTree traceIntervalChangedHandler;

        /// <summary>
        /// Stores the identity values and starts with the controller's DefaultConfigurationID as
        /// the configuration. In all-targets mode it registers collectors from DisableSymbol with
        /// each collector's TargetHost. It then listens to the controller's status events, so
        /// collectors that start later are added through OnCollectorStatus.
        /// </summary>
        public TreeNodeHelper(NetworkEventArgs controller, bool isAllTargets, IServerTransport transport, string name, string uniqueID)
            : base(transport, StubToken.NavigateCondition(73849), false)
        {
            this.controller = controller;
            IsAllTargets = isAllTargets;
            this.name = name;
            UniqueID = uniqueID;
            ConfigurationID = controller.DefaultConfigurationID;

            if (IsAllTargets)
            {
                var collectors = this.controller.DisableSymbol();
                // The loop bound is ComponentLayout.NavigateCondition on the collection, cast to
                // int. A collector whose TargetHost is null is skipped by RegisterPackage.
                for (int i = 0; i < (int)ComponentLayout.NavigateCondition(collectors); i++)
                {
                    var collector = collectors[i];
                    RegisterPackage(collector, collector.TargetHost);
                }

                this.controller.CollectionStatusEvent += OnCollectorStatus;
            }
        }

        /// <summary>
        /// Builds a new list of the current entries as ISummaryItem under the lock, so callers can
        /// enumerate it while the live list changes. The items are the same DriveSet objects, not
        /// copies. Assigning to this property throws InvalidOperationException.
        /// </summary>
        public List<ISummaryItem> Hosts
        {
            get
            {
                lock (hosts)
                {
                    return hosts.Cast<ISummaryItem>().ToList();
                }
            }

            set => throw new InvalidOperationException();
        }

        public bool IsAllTargets
        {
            get => isAllTargets;
            set => isAllTargets = value;
        }

        public string UniqueID
        {
            get => uniqueID;
            set => uniqueID = value;
        }

        public int DbID
        {
            get => dbID;
            set => dbID = value;
        }

        public string Name
        {
            get => name;
            set => SetName(value);
        }

        /// <summary>
        /// Assigns the name and raises SummaryRenamed with UniqueID and the new name, but only when
        /// DeploymentToken.NavigateCondition(name, newName) returns true. Otherwise the name stays
        /// unchanged and no event fires.
        /// </summary>
        public void SetName(string newName)
        {
            if (DeploymentToken.NavigateCondition(name, newName))
            {
                name = newName;
                summaryRenamedHandler?.Invoke(UniqueID, name);
            }
        }

        public string ConfigurationID
        {
            get => configurationID;
            set => configurationID = value;
        }

        /// <summary>
        /// Plain assignment; no event is raised when the configuration ID changes.
        /// </summary>
        public void SetConfigID(string configID)
        {
            ConfigurationID = configID;
        }

        /// <summary>
        /// Runs the same assignment on a thread-pool task. ConfigureAwait(false) lets the
        /// continuation resume without the captured context.
        /// </summary>
        public async Task SetConfigIDAsync(string configID)
        {
            await Task.Run(() => ConfigurationID = configID).ConfigureAwait(false);
        }

        /// <summary>
        /// Lock-free subscription: the loop reads the current delegate, builds the combined one,
        /// and publishes it with Interlocked.CompareExchange only if the field still holds the
        /// value it read. If another thread swapped the field in the meantime, the loop retries
        /// with the fresh value, so a concurrent subscription is never overwritten. Every event
        /// below uses the same pattern and differs only in its backing field and in the helper
        /// whose NavigateCondition result is cast.
        /// </summary>
        public event GroupScope TraceHopEvent
        {
            add
            {
                GroupScope originalHandler;
                GroupScope newHandler;

                do
                {
                    originalHandler = traceHopHandler;
                    newHandler = (GroupScope)DatabaseEventArgs.NavigateCondition(Delegate.Combine(originalHandler, value));
                }
                while (!ReferenceEquals(System.Threading.Interlocked.CompareExchange(ref traceHopHandler, newHandler, originalHandler), originalHandler));
            }

            // Uses the same retry loop, with Delegate.Remove in place of Delegate.Combine.
            remove
            {
                GroupScope originalHandler;
                GroupScope newHandler;

                do
                {
                    originalHandler = traceHopHandler;
                    newHandler = (GroupScope)DatabaseEventArgs.NavigateCondition(Delegate.Remove(originalHandler, value));
                }
                while (!ReferenceEquals(System.Threading.Interlocked.CompareExchange(ref traceHopHandler, newHandler, originalHandler), originalHandler));
            }
        }

        /// <summary>
        /// Subscribers receive the args forwarded by OnHostNameChanged from each registered host's
        /// HostNameChanged event.
        /// </summary>
        public event HostNameResolvedHandler HostNameResolved
        {
            add
            {
                HostNameResolvedHandler originalHandler;
                HostNameResolvedHandler newHandler;

                do
                {
                    originalHandler = hostNameResolvedHandler;
                    newHandler = (HostNameResolvedHandler)SymbolStream.NavigateCondition(Delegate.Combine(originalHandler, value));
                }
                while (!ReferenceEquals(System.Threading.Interlocked.CompareExchange(ref hostNameResolvedHandler, newHandler, originalHandler), originalHandler));
            }

            remove
            {
                HostNameResolvedHandler originalHandler;
                HostNameResolvedHandler newHandler;

                do
                {
                    originalHandler = hostNameResolvedHandler;
                    newHandler = (HostNameResolvedHandler)SymbolStream.NavigateCondition(Delegate.Remove(originalHandler, value));
                }
                while (!ReferenceEquals(System.Threading.Interlocked.CompareExchange(ref hostNameResolvedHandler, newHandler, originalHandler), originalHandler));
            }
        }

        /// <summary>
        /// Relays the TargetHostChanged event of each registered collector through
        /// OnTargetHostChanged.
        /// </summary>
        public event FileService TargetHostChanged
        {
            add
            {
                FileService originalHandler;
                FileService newHandler;

                do
                {
                    originalHandler = targetHostChangedHandler;
                    newHandler = (FileService)AspectDictionary.NavigateCondition(Delegate.Combine(originalHandler, value));
                }
                while (!ReferenceEquals(System.Threading.Interlocked.CompareExchange(ref targetHostChangedHandler, newHandler, originalHandler), originalHandler));
            }

            remove
            {
                FileService originalHandler;
                FileService newHandler;

                do
                {
                    originalHandler = targetHostChangedHandler;
                    newHandler = (FileService)AspectDictionary.NavigateCondition(Delegate.Remove(originalHandler, value));
                }
                while (!ReferenceEquals(System.Threading.Interlocked.CompareExchange(ref targetHostChangedHandler, newHandler, originalHandler), originalHandler));
            }
        }

        /// <summary>
        /// Carries HostAdded, HostRemoved, CollectorPaused and CollectorStarted notifications.
        /// RegisterPackage and RemoveItem skip building the notification entirely when nobody
        /// listens.
        /// </summary>
        public event SummaryChangedHandler SummaryChanged
        {
            add
            {
                SummaryChangedHandler originalHandler;
                SummaryChangedHandler newHandler;

                do
                {
                    originalHandler = summaryChangedHandler;
                    newHandler = (SummaryChangedHandler)NetworkToken.NavigateCondition(Delegate.Combine(originalHandler, value));
                }
                while (!ReferenceEquals(System.Threading.Interlocked.CompareExchange(ref summaryChangedHandler, newHandler, originalHandler), originalHandler));
            }

            remove
            {
                SummaryChangedHandler originalHandler;
                SummaryChangedHandler newHandler;

                do
                {
                    originalHandler = summaryChangedHandler;
                    newHandler = (SummaryChangedHandler)NetworkToken.NavigateCondition(Delegate.Remove(originalHandler, value));
                }
                while (!ReferenceEquals(System.Threading.Interlocked.CompareExchange(ref summaryChangedHandler, newHandler, originalHandler), originalHandler));
            }
        }

        /// <summary>
        /// Raised only by SetName, which the Name setter also calls.
        /// </summary>
        public event SummaryRenamedHandler SummaryRenamed
        {
            add
            {
                SummaryRenamedHandler originalHandler;
                SummaryRenamedHandler newHandler;

                do
                {
                    originalHandler = summaryRenamedHandler;
                    newHandler = (SummaryRenamedHandler)TextFileToken.NavigateCondition(Delegate.Combine(originalHandler, value));
                }
                while (!ReferenceEquals(System.Threading.Interlocked.CompareExchange(ref summaryRenamedHandler, newHandler, originalHandler), originalHandler));
            }

            remove
            {
                SummaryRenamedHandler originalHandler;
                SummaryRenamedHandler newHandler;

                do
                {
                    originalHandler = summaryRenamedHandler;
                    newHandler = (SummaryRenamedHandler)TextFileToken.NavigateCondition(Delegate.Remove(originalHandler, value));
                }
                while (!ReferenceEquals(System.Threading.Interlocked.CompareExchange(ref summaryRenamedHandler, newHandler, originalHandler), originalHandler));
            }
        }

        /// <summary>
        /// Forwarded from each registered collector's ConfigurationChanged event.
        /// </summary>
        public event MemoryStream CollectorConfigurationChanged
        {
            add
            {
                MemoryStream originalHandler;
                MemoryStream newHandler;

                do
                {
                    originalHandler = configurationChangedHandler;
                    newHandler = (MemoryStream)AddinResolver.NavigateCondition(Delegate.Combine(originalHandler, value));
                }
                while (!ReferenceEquals(System.Threading.Interlocked.CompareExchange(ref configurationChangedHandler, newHandler, originalHandler), originalHandler));
            }

            remove
            {
                MemoryStream originalHandler;
                MemoryStream newHandler;

                do
                {
                    originalHandler = configurationChangedHandler;
                    newHandler = (MemoryStream)AddinResolver.NavigateCondition(Delegate.Remove(originalHandler, value));
                }
                while (!ReferenceEquals(System.Threading.Interlocked.CompareExchange(ref configurationChangedHandler, newHandler, originalHandler), originalHandler));
            }
        }

        /// <summary>
        /// Raised only for the Paused and Started actions. The Closed action removes entries
        /// without forwarding its args here.
        /// </summary>
        public event DiskContext CollectorStatusChanged
        {
            add
            {
                DiskContext originalHandler;
                DiskContext newHandler;

                do
                {
                    originalHandler = statusChangedHandler;
                    newHandler = (DiskContext)DiskTable.NavigateCondition(Delegate.Combine(originalHandler, value));
                }
                while (!ReferenceEquals(System.Threading.Interlocked.CompareExchange(ref statusChangedHandler, newHandler, originalHandler), originalHandler));
            }

            remove
            {
                DiskContext originalHandler;
                DiskContext newHandler;

                do
                {
                    originalHandler = statusChangedHandler;
                    newHandler = (DiskContext)DiskTable.NavigateCondition(Delegate.Remove(originalHandler, value));
                }
                while (!ReferenceEquals(System.Threading.Interlocked.CompareExchange(ref statusChangedHandler, newHandler, originalHandler), originalHandler));
            }
        }

        /// <summary>
        /// Forwarded from each registered collector's TraceIntervalChanged event.
        /// </summary>
        public event MemoryTree CollectorTraceIntervalChanged
        {
            add
            {
                MemoryTree originalHandler;
                MemoryTree newHandler;

                do
                {
                    originalHandler = traceIntervalChangedHandler;
                    newHandler = (MemoryTree)ResourceService.NavigateCondition(Delegate.Combine(originalHandler, value));
                }
                while (!ReferenceEquals(System.Threading.Interlocked.CompareExchange(ref traceIntervalChangedHandler, newHandler, originalHandler), originalHandler));
            }

            remove
            {
                MemoryTree originalHandler;
                MemoryTree newHandler;

                do
                {
                    originalHandler = traceIntervalChangedHandler;
                    newHandler = (MemoryTree)ResourceService.NavigateCondition(Delegate.Remove(originalHandler, value));
                }
                while (!ReferenceEquals(System.Threading.Interlocked.CompareExchange(ref traceIntervalChangedHandler, newHandler, originalHandler), originalHandler));
            }
        }

        /// <summary>
        /// Searches the list under the lock for the first entry whose CollectorID is accepted by
        /// ConditionDictionary.NavigateCondition and whose HostID equals hostID. It returns that
        /// live entry, or null when nothing matches.
        /// </summary>
        public DriveSet AllocateSolution(string collectorID, int hostID)
        {
            lock (hosts)
            {
                foreach (var available in hosts)
                {
                    var flag = ConditionDictionary.NavigateCondition(available.CollectorID, collectorID);
                    if (flag && available.HostID == hostID)
                    {
                        return available;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Because this is async void, callers cannot await it, and an exception thrown here goes
        /// to the synchronization context rather than to the caller. If the lookup returns a null
        /// collector, or the collector has no host for hostID, the call ends without doing
        /// anything.
        /// </summary>
        public async void AddHost(string collectorID, int hostID)
        {
            try
            {
                var collector = await controller.GetCollectorByIDAsync(collectorID);
                var host = collector?.GetHost(hostID);

                if (host != null)
                {
                    RegisterPackage(collector, host);
                }
            }
            catch (Exception ex)
            {
                // The rethrow keeps only the message, so the original exception type and stack
                // trace are not carried along. A null message becomes an empty string.
                throw new Exception(ex.Message ?? "");
            }
        }

        /// <summary>
        /// Adds one entry for a collector/host pair and wires up its events. Null arguments, or a
        /// pair already present (same HostID and a CollectorID accepted by
        /// ConditionDictionary.NavigateCondition), return with no change and no event. The
        /// duplicate check and the insert share one lock; the new DriveSet's fields and
        /// subscriptions are filled in after the lock is released. dbID defaults to 0 and is stored
        /// on the entry.
        /// </summary>
        public void RegisterPackage(ICollector collector, IHost host, int dbID = 0)
        {
            if (collector is null || null == host)
            {
                return;
            }

            DriveSet dataset;
            lock (hosts)
            {
                // The "is DriveSet" test turns the FirstOrDefault result into a found flag: the
                // null that FirstOrDefault returns when nothing matches tests false.
                var flag = hosts.FirstOrDefault(available =>
                   ConditionDictionary.NavigateCondition(available.CollectorID, collector.CollectorID) &&
                   available.HostID == host.HostID) is DriveSet;
                if (flag)
                {
                    return;
                }

                dataset = new DriveSet();
                hosts.Add(dataset);
            }

            // Host events are taken from the collector for this HostID. The handlers attached here
            // and at collector level are the ones Dispose detaches.
            dataset.HostEvents = collector.GetHostEvents(host.HostID);
            dataset.Collector = collector;
            dataset.CollectorID = collector.CollectorID;
            dataset.HostID = host.HostID;
            dataset.DbID = dbID;
            // Every registration adds the four collector handlers again. A collector registered
            // with two hosts therefore delivers each of its events to this class twice.
            collector.StatusChanged += OnCollectorStatus;
            collector.TargetHostChanged += OnTargetHostChanged;
            collector.ConfigurationChanged += OnConfigurationChanged;
            collector.TraceIntervalChanged += OnTraceIntervalChanged;
            dataset.HostEvents.HostNameChanged += OnHostNameChanged;
            dataset.HostEvents.TraceHop += OnTraceHop;
            // HostAdded is sent only after the entry is fully populated, and only when
            // SummaryChanged has subscribers.
            if (null != summaryChangedHandler)
            {
                var builder = new Builder
                {
                    SummaryGuid = UniqueID,
                    ChangeType = SummaryChangeType.HostAdded,
                    CollectorID = collector.CollectorID,
                    HostID = host.HostID
                };
                summaryChangedHandler(builder);
            }
        }

        private void OnConfigurationChanged(IConfigurationChangedArgs args)
        {
            configurationChangedHandler?.Invoke(args);
        }

        private void OnTraceIntervalChanged(ITraceIntervalChangedArgs args)
        {
            traceIntervalChangedHandler?.Invoke(args);
        }

        /// <summary>
        /// Unsubscribes from the controller, then copies and clears the list under the lock so
        /// later lookups find no entries. Handlers are detached outside the lock, working from the
        /// copy. Null entries are skipped, and so are the parts of an entry whose Collector or
        /// HostEvents is null. No HostRemoved notifications are raised, and base.Dispose runs last.
        /// </summary>
        public override void Dispose()
        {
            controller.CollectionStatusEvent -= OnCollectorStatus;
            IEnumerable<DriveSet> resourceSets;
            lock (hosts)
            {
                resourceSets = hosts.ToList();
                hosts.Clear();
            }

            foreach (var dataset in resourceSets)
            {
                if (dataset is null)
                {
                    continue;
                }

                if (dataset.Collector != null)
                {
                    dataset.Collector.StatusChanged -= OnCollectorStatus;
                    dataset.Collector.TargetHostChanged -= OnTargetHostChanged;
                    dataset.Collector.ConfigurationChanged -= OnConfigurationChanged;
                    dataset.Collector.TraceIntervalChanged -= OnTraceIntervalChanged;
                }

                if (dataset.HostEvents != null)
                {
                    dataset.HostEvents.HostNameChanged -= OnHostNameChanged;
                    dataset.HostEvents.TraceHop -= OnTraceHop;
                }
            }

            base.Dispose();
        }

        private void OnTraceHop(ITraceEventArgs args)
        {
            traceHopHandler?.Invoke(args);
        }

        private void OnHostNameChanged(IHostNameResolutionArgs args)
        {
            hostNameResolvedHandler?.Invoke(args);
        }

        /// <summary>
        /// Dispatches on args.Action; any action other than Closed, Paused or Started is ignored.
        /// </summary>
        private void OnCollectorStatus(ICollectorStatusEventArgs args)
        {
            if (args.Action == CollectorAction.Closed)
            {
                IEnumerable<DriveSet> sets;
                lock (hosts)
                {
                    // ToList copies the matching entries inside the lock because RemoveItem
                    // modifies the list, which would break a lazy Where still enumerating it. The
                    // match test is repeated on each copied entry before it is removed.
                    sets = hosts.Where(available => ConditionDictionary.NavigateCondition(available.CollectorID, args.CollectorID)).ToList();
                }

                foreach (var i in sets)
                {
                    if (ConditionDictionary.NavigateCondition(i.CollectorID, args.CollectorID))
                    {
                        RemoveItem(i);
                    }
                }
            }
            else if (args.Action == CollectorAction.Paused)
            {
                IEnumerable<DriveSet> resources;
                lock (hosts)
                {
                    // Raises CollectorPaused once per entry of the collector: a collector with
                    // hosts 1 and 2 produces two notifications. The raw args are then forwarded to
                    // CollectorStatusChanged.
                    resources = hosts.Where(available => ConditionDictionary.NavigateCondition(available.CollectorID, args.CollectorID)).ToList();
                }

                foreach (var s in resources)
                {
                    RaiseSummaryChanged(SummaryChangeType.CollectorPaused, s);
                }

                statusChangedHandler?.Invoke(args);
            }
            else if (args.Action == CollectorAction.Started)
            {
                // In all-targets mode the collector's TargetHost is registered first, and
                // RegisterPackage ignores it if it is already present. A newly added entry
                // therefore gets HostAdded and then, in the loop below, CollectorStarted.
                if (IsAllTargets)
                {
                    var collector = controller.GetCollectorByID(args.CollectorID);
                    if (collector != null)
                    {
                        RegisterPackage(collector, collector.TargetHost);
                    }
                }

                IEnumerable<DriveSet> mesh;
                lock (hosts)
                {
                    mesh = hosts.Where(available => ConditionDictionary.NavigateCondition(available.CollectorID, args.CollectorID)).ToList();
                }

                foreach (var y in mesh)
                {
                    RaiseSummaryChanged(SummaryChangeType.CollectorStarted, y);
                }

                statusChangedHandler?.Invoke(args);
            }
        }

        private void OnTargetHostChanged(ITargetHostChangedArgs args)
        {
            targetHostChangedHandler?.Invoke(args);
        }

        /// <summary>
        /// Builds a notification for the item's collector and host, tagged with UniqueID, and
        /// invokes SummaryChanged if anyone listens.
        /// </summary>
        private void RaiseSummaryChanged(SummaryChangeType changeType, ISummaryItem item)
        {
            var builder = new Builder
            {
                ChangeType = changeType,
                CollectorID = item.CollectorID,
                HostID = item.HostID,
                SummaryGuid = UniqueID
            };
            if (null != summaryChangedHandler)
            {
                summaryChangedHandler(builder);
            }
        }

        /// <summary>
        /// Looks up the session through controller.CopyDatabase and removes every entry of the
        /// session's collector, whatever its host. When the lookup returns null, nothing is
        /// removed.
        /// </summary>
        public void RemoveAllHostsFromSession(string sessionID)
        {
            var session = controller.CopyDatabase(sessionID);
            if (session != null)
            {
                IEnumerable<DriveSet> offeredSets;
                lock (hosts)
                {
                    offeredSets = hosts.Where(available => ConditionDictionary.NavigateCondition(available.CollectorID, session.CollectorID)).ToList();
                }

                foreach (var j in offeredSets)
                {
                    RemoveItem(j);
                }
            }
        }

        /// <summary>
        /// Finds the first matching entry under the lock and removes it through RemoveItem outside
        /// the lock. When no entry matches, nothing happens and no HostRemoved is raised.
        /// </summary>
        public void RemoveHost(string collectorID, int hostID)
        {
            DriveSet dataSet;
            lock (hosts)
            {
                dataSet = hosts.FirstOrDefault(available =>
                   ConditionDictionary.NavigateCondition(available.CollectorID, collectorID) &&
                   available.HostID == hostID);
            }

            if (!(dataSet is null))
            {
                RemoveItem(dataSet);
            }
        }

        /// <summary>
        /// Removes every entry matching the item's collector and host. It then fetches the
        /// collector again with controller.AttachConnection and detaches this class from that
        /// host's HostNameChanged and TraceHop events. HostRemoved is built from the item's IDs and
        /// raised when SummaryChanged has subscribers, however many entries RemoveAll took out.
        /// </summary>
        private void RemoveItem(ISummaryItem item)
        {
            lock (hosts)
            {
                hosts.RemoveAll(available =>
                   ConditionDictionary.NavigateCondition(available.CollectorID, item.CollectorID) &&
                   available.HostID == item.HostID);
            }

            var collector = controller.AttachConnection(item.CollectorID);
            IHostEvents events = collector?.GetHostEvents(item.HostID);
            if (events != null)
            {
                events.HostNameChanged -= OnHostNameChanged;
                events.TraceHop -= OnTraceHop;
            }

            if (summaryChangedHandler != null)
            {
                var builder = new Builder
                {
                    ChangeType = SummaryChangeType.HostRemoved,
                    CollectorID = item.CollectorID,
                    HostID = item.HostID,
                    SummaryGuid = UniqueID
                };
                summaryChangedHandler(builder);
            }
        }

        /// <summary>
        /// Returns true when at least one entry's collector reports RequiresEntireDataAggregation.
        /// The check runs under the lock, and an empty list gives false.
        /// </summary>
        public bool AnyRequireEntireDataAggregation()
        {
            lock (hosts)
            {
                return hosts.Any(available => available.Collector.RequiresEntireDataAggregation());
            }
        }

        /// <summary>
        /// Explicit ISummary implementation that reads and writes the base class's ContractID.
        /// </summary>
        string ISummary.ContractID
        {
            get => base.ContractID;
            set => base.ContractID = value;
        }
    }
}
