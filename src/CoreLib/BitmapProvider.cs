using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Seldevel.PacketGenerator;

namespace CoreLib
{
    /// <summary>
    /// The probe scheduler shared by all collectors, and the registry of packet generator types by
    /// ping type ID. Scheduled trace starts run on one thread in time order; probes go to the
    /// generator of their ping type, and every answer is handed to the collector that sent it.
    /// </summary>
    public class BitmapProvider
    {
        public const string OsTracerouteCommand = "OsTracerouteCommand";

        /// <summary>
        /// Holds null: a screen's first load starts with no working state.
        /// </summary>
        public static object aen;

        /// <summary>
        /// Generator types by ping type ID; the first one is the default.
        /// </summary>
        public static List<PacketGenInfo> PacketGenerators = new List<PacketGenInfo>
        {
            new PacketGenInfo(IcmpSocketsPInvoke.captionInstance, info => new ProcessCollection(), info => new IcmpSocketsPInvoke()),
            new PacketGenInfo(MenuSerializer.captionInstance, info => new ProcessCollection(), info => new MenuSerializer()),
            new PacketGenInfo(OsTracerouteCommand, info => new ProcessCollection(), info => new MenuItemSite()),
        };

        /// <summary>
        /// Engine failures (generator errors) for the service to log.
        /// </summary>
        public event Action<Exception> NavigateCondition;

        private readonly Action coreShutdown;
        private readonly Action bootEntry;
        private readonly List<MenuItemContext> scheduled = new List<MenuItemContext>();
        private readonly AutoResetEvent scheduleChanged = new AutoResetEvent(false);
        private readonly ConcurrentDictionary<string, IPacketGenerator> generators = new ConcurrentDictionary<string, IPacketGenerator>();
        private readonly ConcurrentDictionary<string, Action<PacketInformation>> collectors = new ConcurrentDictionary<string, Action<PacketInformation>>();
        private readonly ConcurrentDictionary<string, ushort> cutTraces = new ConcurrentDictionary<string, ushort>();
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        private Thread schedulerThread;

        public BitmapProvider(Action coreShutdown, Action bootEntry)
        {
            this.coreShutdown = coreShutdown;
            this.bootEntry = bootEntry;
        }

        /// <summary>
        /// Uses this generator for the ping type instead of making one from PacketGenerators.
        /// </summary>
        public void SetGenerator(string pingTypeID, IPacketGenerator generator)
        {
            Hook(generator);
            generators[pingTypeID] = generator;
        }

        public void RegisterCollector(string collectorID, Action<PacketInformation> onResponse)
        {
            collectors[collectorID] = onResponse;
        }

        public void UnregisterCollector(string collectorID)
        {
            collectors.TryRemove(collectorID, out Action<PacketInformation> _);
            lock (scheduled)
                scheduled.RemoveAll(e => e.CollectorID == collectorID);
            foreach (var key in cutTraces.Keys.Where(k => k.StartsWith(collectorID + "|")).ToList())
                cutTraces.TryRemove(key, out ushort _);
        }

        /// <summary>
        /// Queues a trace start.
        /// </summary>
        public void RegisterPackage(MenuItemContext entry)
        {
            EnsureSchedulerRunning();
            lock (scheduled)
                scheduled.Add(entry);
            scheduleChanged.Set();
        }

        /// <summary>
        /// Sends the probes of one trace, spaced by their InterHopDelay.
        /// </summary>
        public void CloseDialog(PacketInformation[] packets)
        {
            if (packets.Length == 0)
                return;
            IPacketGenerator generator = GetGenerator(packets[0].PingTypeID);
            TimeSpan delay = packets[0].InterHopDelay;
            if (delay <= TimeSpan.Zero)
            {
                Send(generator, packets);
                return;
            }
            Task.Run(async () =>
            {
                foreach (var packet in packets)
                {
                    if (cancellation.IsCancellationRequested)
                        return;
                    Send(generator, packet);
                    await Task.Delay(delay);
                }
            });
        }

        /// <summary>
        /// The trace has found its target at the given hop: probes for later hops that are not
        /// sent yet are dropped, and their answers are marked to be ignored.
        /// </summary>
        public void UpdateOutline(string collectorID, DateTime traceDatime, ushort hop)
        {
            cutTraces[TraceKey(collectorID, traceDatime)] = hop;
        }

        /// <summary>
        /// Stops the scheduler and the generators and waits for the scheduler thread to end.
        /// </summary>
        public void Join()
        {
            cancellation.Cancel();
            scheduleChanged.Set();
            foreach (var generator in generators.Values)
                generator.Stop();
            schedulerThread?.Join();
        }

        private void Send(IPacketGenerator generator, params PacketInformation[] packets)
        {
            var toSend = packets.Where(p => !IsCut(p)).ToArray();
            if (toSend.Length == 0)
                return;
            generator.PacketsSent += toSend.Length;
            generator.SendPackets(toSend);
        }

        private bool IsCut(PacketInformation packet)
        {
            return !packet.IsTargetProbe && cutTraces.TryGetValue(TraceKey(packet.CollectorID, packet.TraceDateTime), out ushort hop) && packet.Hop > hop;
        }

        private static string TraceKey(string collectorID, DateTime traceDatime)
        {
            return collectorID + "|" + traceDatime.Ticks;
        }

        private IPacketGenerator GetGenerator(string pingTypeID)
        {
            return generators.GetOrAdd(pingTypeID ?? PacketGenerators[0].ID, id =>
            {
                PacketGenInfo info = PacketGenerators.FirstOrDefault(i => i.ID == id) ?? PacketGenerators[0];
                IPacketGenerator generator = info.CreateGenerator(info);
                Hook(generator);
                return generator;
            });
        }

        private void Hook(IPacketGenerator generator)
        {
            if (generator.ThreadPrioritySetter == null)
                generator.ThreadPrioritySetter = () => Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;
            generator.OnPacketResponse += OnPacketResponse;
            generator.ContextException += OnContextException;
            generator.EnsureStarted();
        }

        private void OnPacketResponse(object sender, PacketInformation packet)
        {
            if (IsCut(packet))
                packet.IsIgnore = true;
            if (collectors.TryGetValue(packet.CollectorID, out Action<PacketInformation> onResponse))
                onResponse(packet);
        }

        private void OnContextException(Exception exception, string collectorID)
        {
            NavigateCondition?.Invoke(exception);
        }

        private void EnsureSchedulerRunning()
        {
            lock (scheduled)
            {
                if (schedulerThread != null)
                    return;
                schedulerThread = new Thread(RunScheduler) { IsBackground = true };
                schedulerThread.Start();
            }
        }

        /// <summary>
        /// Runs due trace starts in time order. The inter-hop delay handed to a trace spreads its
        /// probes over a quarter of its interval, at most 25 ms apart.
        /// </summary>
        private void RunScheduler()
        {
            bootEntry?.Invoke();
            try
            {
                RunDueTraces();
            }
            catch (Exception ex)
            {
                // The scheduler thread cannot go on; the service is told to shut its core down.
                NavigateCondition?.Invoke(ex);
                coreShutdown?.Invoke();
            }
        }

        private void RunDueTraces()
        {
            while (!cancellation.IsCancellationRequested)
            {
                MenuItemContext due = null;
                long wait = -1;
                lock (scheduled)
                {
                    if (scheduled.Count > 0)
                    {
                        MenuItemContext next = scheduled.OrderBy(e => e.When).First();
                        long now = QueueTree.NavigateCondition();
                        if (next.When <= now)
                        {
                            scheduled.Remove(next);
                            due = next;
                        }
                        else
                        {
                            wait = next.When - now;
                        }
                    }
                }
                if (due == null)
                {
                    if (wait < 0)
                        scheduleChanged.WaitOne();
                    else
                        scheduleChanged.WaitOne(TimeSpan.FromTicks(wait));
                    continue;
                }
                long spread = due.TraceInterval.Ticks / 4 / Math.Max(1, due.MostRecentHopCount);
                TimeSpan interHopDelay = TimeSpan.FromTicks(Math.Min(spread, TimeSpan.FromMilliseconds(25).Ticks));
                try
                {
                    due.Callback(interHopDelay, due.IsStartTrace, due.ForcePausedTreshold);
                }
                catch (Exception ex)
                {
                    NavigateCondition?.Invoke(ex);
                }
            }
        }
    }
}
