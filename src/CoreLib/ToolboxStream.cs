using System.Threading.Tasks;
using System.Threading;
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Seldevel.Controller;
using System.Linq;
using Seldevel.NetworkDiscovery;

namespace CoreLib
{
    public partial class ToolboxStream : IDisposable
    {
        public readonly ContextToken captionInstance = new ContextToken(StringConstants.PROTO_SUBNET_SCAN_NAME, StringConstants.PROTO_SUBNET_SCAN_DESC);
        public readonly ContextToken uriPosition = new ContextToken(StringConstants.PROTO_MDNS_NAME, StringConstants.PROTO_MDNS_DESC);
        public readonly ContextToken variableHeader = new ContextToken(StringConstants.PROTO_SSDP_NAME, StringConstants.PROTO_SSDP_DESC);
        public readonly ContextToken childUserData = new ContextToken(StringConstants.PROTO_ARP_NAME, StringConstants.PROTO_ARP_DESC);
        public readonly ContextToken[] agg;
        private bool isRunning;
        private WindowSerializer results;
        private System.Threading.CancellationTokenSource cancellation;
        private ConnectionTree discoveryEngine;

        public ToolboxStream(System.Func<AspectList> icmpSenderFactory, System.Func<ClientConverter> arpScannerFactory, System.Func<ClientDictionary> hostnameResolverFactory)
        {
            this.DeviceDiscoveryEngine = new ConnectionTree(icmpSenderFactory, arpScannerFactory, hostnameResolverFactory);
            agg = new[] { this.captionInstance, this.uriPosition, this.variableHeader, this.childUserData };
            Utils.PaneSettingsBitmapScope.UpdateOutline<ContextToken>(agg, SubscribeProtocol);
        }

        public event System.Action<System.Exception> NavigateCondition;

        public event System.Action<ContextToken> UpdateOutline;

        public event System.Action AllocateSolution;

        public event SolutionManager RegisterPackage;

        public bool IsRunning
        {
            get { return isRunning; }
            private set { isRunning = value; }
        }

        public ConnectionTree DeviceDiscoveryEngine
        {
            get { return discoveryEngine; }
            private set { discoveryEngine = value; }
        }

        void OnProtocolChanged(ContextToken protocol) { System.Action<ContextToken> handler = this.UpdateOutline; handler?.Invoke(protocol); }

        void OnItemDiscovered(TreeNodeEditor change) { SolutionManager handler = this.RegisterPackage; handler?.Invoke(change); }

        public void Dispose() => EnableDirectory();

        /// <summary>
        /// A scan may start only when none is running and at least one protocol is enabled; with
        /// all disabled, listeners get an error instead.
        /// </summary>
        bool CanStart()
        {
            if (IsRunning) return false;
            if (agg.All(protocol => !protocol.NavigateCondition))
            {
                this.NavigateCondition?.Invoke(new System.Exception(StubToken.NavigateCondition(57885)));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs discovery on a remote sentinel: results arrive as ping server events filtered to
        /// this sentinel id, and a poll refreshes every five seconds until cancelled.
        /// </summary>
        public async Task CleanComponent(IPingServer pingServer, long sentinelId)
        {
            if (!CanStart()) return;
            IsRunning = true;
            cancellation = new System.Threading.CancellationTokenSource();
            results = new WindowSerializer();
            results.NavigateCondition += new SolutionManager(OnItemDiscovered);
            this.AllocateSolution?.Invoke();
            var deviceSubscription = Observable.FromEvent<AddinLayout, ISentinelLndDeviceDataArgs>(handler => pingServer.SentinelLndDeviceDataReceived += handler, handler => pingServer.SentinelLndDeviceDataReceived -= handler).Where(args => args.SentinelID == sentinelId)
            .Subscribe(evt =>
            {
                var ip = IPAddress.Parse(evt.IP);
                // MAC text is split on colons and each part read as a hex byte; an empty or null
                // value leaves the MAC null.
                var mac = string.IsNullOrEmpty(evt.MacAddress) ? null : new PhysicalAddress(evt.MacAddress.Split(':').Select(part => System.Convert.ToByte(part, 16)).ToArray());
                // Creates the item on first sight of an IP, otherwise overwrites all its fields
                // with the latest event.
                results?.UpdateOutline(ip, () => new GroupToken(ip) { CloseDialog = evt.Descriptions, IncreaseTextFile = evt.Hostname, RegisterTextFile = evt.DiscoveryProtocols, RegisterPackage = evt.MacVendorInfo, UpdateOutline = mac, CloneFile = evt.ResponseLatency }, item =>
                {
                    item.CloseDialog = evt.Descriptions;
                    item.IncreaseTextFile = evt.Hostname;
                    item.RegisterTextFile = evt.DiscoveryProtocols;
                    item.RegisterPackage = evt.MacVendorInfo;
                    item.UpdateOutline = mac;
                    item.CloneFile = evt.ResponseLatency;
                    return true;
                }, sentinelId);
            });
            // A fresh random value per run is passed to both start and stop, tying the stop to
            // this run.
            var password = Guid.NewGuid().ToString();
            // The event subscription is made before starting so no early device report is missed.
            try
            {
                await pingServer.StartLndOnSentinel(sentinelId, password, childUserData.NavigateCondition, variableHeader.NavigateCondition, this.captionInstance.NavigateCondition, this.uriPosition.NavigateCondition);
            }
            catch
            {
                // If starting fails, the subscription and running state are released before the
                // exception is rethrown.
                deviceSubscription?.Dispose();
                EnableDirectory();
                throw;
            }
            var pollSubscription = Observable.Interval(System.TimeSpan.FromSeconds(5)).Select(tick => RefreshSentinelAsync(pingServer, sentinelId, password).ToObservable()).Subscribe();
            // Cancelling tears down both subscriptions and stops the sentinel; errors here go to
            // listeners, as no caller is awaiting.
            cancellation.Token.Register(async () =>
            {
                try
                {
                    deviceSubscription?.Dispose();
                    pollSubscription?.Dispose();
                    await pingServer.StopLndOnSentinel(sentinelId, password);
                }
                catch (System.Exception ex)
                {
                    this.NavigateCondition?.Invoke(ex);
                }
            });
        }

        /// <summary>
        /// Runs discovery from this machine: scanners start before the started notification is
        /// raised.
        /// </summary>
        public void CloseDialog()
        {
            if (!CanStart()) return;
            IsRunning = true;
            cancellation = new System.Threading.CancellationTokenSource();
            results = new WindowSerializer();
            results.NavigateCondition += new SolutionManager(OnItemDiscovered);
            StartScanners(results, cancellation.Token);
            this.AllocateSolution?.Invoke();
        }

        /// <summary>
        /// Does nothing when idle, so Dispose and repeated calls are harmless.
        /// </summary>
        public void EnableDirectory()
        {
            if (IsRunning)
            {
                IsRunning = false;
                try
                {
                    // Exceptions thrown by cancellation callbacks are swallowed so the state below
                    // is always reset.
                    cancellation.Cancel();
                }
                catch { }
                cancellation = null;
                // Unhooking before clearing keeps late results from reaching listeners after the
                // scan has ended.
                results.NavigateCondition -= new SolutionManager(OnItemDiscovered);
                results.AllocateSolution();
                results = null;
                this.AllocateSolution?.Invoke();
            }
        }

        /// <summary>
        /// Copies the field first so a concurrent stop setting it to null cannot fault between
        /// check and use.
        /// </summary>
        public System.Collections.Generic.IEnumerable<string> IncreaseTextFile() { var current = results; return current?.RegisterPackage(); }

        /// <summary>
        /// Cancellation, disposal and socket failures are expected when a scan stops or a network
        /// is unreachable, so only other errors reach listeners.
        /// </summary>
        void HandleTaskError(System.Exception exception)
        {
            switch (exception)
            {
                case System.OperationCanceledException _:
                    break;
                case System.ObjectDisposedException _:
                    break;
                case System.Net.Sockets.SocketException _:
                    break;
                default:
                    this.NavigateCondition?.Invoke(exception);
                    break;
            }
        }

        void StartScanners(WindowSerializer target, CancellationToken token)
        {
            // This first engine task runs on every scan, whatever the protocol switches say; the
            // four below run only when enabled.
            Utils.SolutionEditorBitmapScope.AllocateSolution(this.DeviceDiscoveryEngine.ExtractTemplate(target, token), HandleTaskError);
            if (this.captionInstance.NavigateCondition)
            {
                Utils.SolutionEditorBitmapScope.AllocateSolution(this.DeviceDiscoveryEngine.RegisterTextFile(target, token), HandleTaskError);
            }
            if (this.uriPosition.NavigateCondition)
            {
                Utils.SolutionEditorBitmapScope.AllocateSolution(this.DeviceDiscoveryEngine.PrintAddin(target, token), HandleTaskError);
            }
            if (variableHeader.NavigateCondition)
            {
                Utils.SolutionEditorBitmapScope.AllocateSolution(this.DeviceDiscoveryEngine.CloneFile(target, token), HandleTaskError);
            }
            if (childUserData.NavigateCondition)
            {
                Utils.SolutionEditorBitmapScope.AllocateSolution(this.DeviceDiscoveryEngine.RegisterPackage(target, token), HandleTaskError);
            }
        }

        void SubscribeProtocol(ContextToken protocol) { protocol.UpdateOutline += new System.Action<ContextToken>(OnProtocolChanged); }
    }
}
