/*
 * Coordinates one discovery run over a ConnectionTree built from three supplied factories, gated
 * by four enable tokens. CloseDialog checks that no run is active and at least one token is on,
 * then creates a cancellation source and a WindowSerializer, subscribes to its item notifications,
 * and starts one unconditional task plus one per enabled token. EnableDirectory, which Dispose
 * also uses, cancels the run, unhooks and releases the collector and clears state.
 * AllocateSolution fires after each start and stop, and token toggles and discovered items are
 * re-raised through this class's own events.
 */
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
        /// <summary>
        /// Holds the four tokens in a fixed order so CanStart can test them together.
        /// </summary>
        public readonly ContextToken[] agg;
        private bool isRunning;
        private WindowSerializer results;
        private System.Threading.CancellationTokenSource cancellation;
        private ConnectionTree discoveryEngine;

        public ToolboxStream(System.Func<AspectList> icmpSenderFactory, System.Func<ClientConverter> arpScannerFactory, System.Func<ClientDictionary> hostnameResolverFactory)
        {
            this.DeviceDiscoveryEngine = new ConnectionTree(icmpSenderFactory, arpScannerFactory, hostnameResolverFactory);
            agg = new[] { this.captionInstance, this.uriPosition, this.variableHeader, this.childUserData };
            // SubscribeProtocol is handed to a helper together with agg. SubscribeProtocol
            // attaches OnProtocolChanged to a token, so that token's toggles surface through this
            // class's UpdateOutline.
            Utils.PaneSettingsBitmapScope.UpdateOutline<ContextToken>(agg, SubscribeProtocol);
        }

        public event System.Action<System.Exception> NavigateCondition;

        public event System.Action<ContextToken> UpdateOutline;

        public event System.Action AllocateSolution;

        public event ChangeNotificationHandler RegisterPackage;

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

        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe between the null check and the
        /// call cannot leave it null.
        /// </summary>
        void OnProtocolChanged(ContextToken protocol) { System.Action<ContextToken> handler = this.UpdateOutline; handler?.Invoke(protocol); }

        void OnItemDiscovered(TreeNodeEditor change) { ChangeNotificationHandler handler = this.RegisterPackage; handler?.Invoke(change); }

        public void Dispose() => EnableDirectory();

        bool CanStart()
        {
            if (IsRunning) return false;
            // With every token off there is nothing optional to run, so the error event fires
            // instead of a start. For example, setting all four tokens false makes this return
            // false.
            if (agg.All(protocol => !protocol.NavigateCondition))
            {
                this.NavigateCondition?.Invoke(new System.Exception(StubToken.NavigateCondition(57885)));
                return false;
            }
            return true;
        }

        public void CloseDialog()
        {
            if (!CanStart()) return;
            IsRunning = true;
            cancellation = new System.Threading.CancellationTokenSource();
            results = new WindowSerializer();
            // Subscribed before StartScanners, so items reported as soon as the tasks begin still
            // reach RegisterPackage listeners.
            results.NavigateCondition += new ChangeNotificationHandler(OnItemDiscovered);
            StartScanners(results, cancellation.Token);
            this.AllocateSolution?.Invoke();
        }

        public void EnableDirectory()
        {
            if (IsRunning)
            {
                // Cleared first, so a second call, or a Dispose during stopping, skips this block.
                IsRunning = false;
                // Cancel can throw if a callback registered on the token throws. Swallowing that
                // lets the cleanup below still run.
                try
                {
                    cancellation.Cancel();
                }
                catch { }
                cancellation = null;
                // A new delegate over the same target and method equals the one added earlier, so
                // this removes that subscription.
                results.NavigateCondition -= new ChangeNotificationHandler(OnItemDiscovered);
                results.AllocateSolution();
                results = null;
                this.AllocateSolution?.Invoke();
            }
        }

        /// <summary>
        /// Reads results once into a local, so a concurrent stop that nulls the field makes this
        /// return null instead of throwing. It also returns null when no run is active.
        /// </summary>
        public System.Collections.Generic.IEnumerable<string> IncreaseTextFile() { var current = results; return current?.RegisterPackage(); }

        void HandleTaskError(System.Exception exception)
        {
            // Cancellation, disposal and socket exceptions are dropped silently, and every other
            // exception is passed to NavigateCondition listeners.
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
            // This task starts on every run regardless of the tokens, while each of the four below
            // starts only if its token is enabled. All tasks share target and token, so one Cancel
            // stops every one of them.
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
