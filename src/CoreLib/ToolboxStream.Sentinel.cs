using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Seldevel.Controller;

namespace CoreLib
{
    /// <summary>
    /// The remote-sentinel half of the discovery controller; it needs the ping server contract
    /// (IPingServer), so it builds once that contract is in.
    /// </summary>
    public partial class ToolboxStream
    {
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
            results.NavigateCondition += new ChangeNotificationHandler(OnItemDiscovered);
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
        /// Repeats the start request of a running sentinel discovery with the same run value and
        /// the current protocol switches, which keeps the agent's inactivity timer from ending it.
        /// </summary>
        async Task RefreshSentinelAsync(IPingServer pingServer, long sentinelId, string password)
        {
            try
            {
                await pingServer.StartLndOnSentinel(sentinelId, password, childUserData.NavigateCondition, variableHeader.NavigateCondition, this.captionInstance.NavigateCondition, this.uriPosition.NavigateCondition);
            }
            catch (System.Exception ex)
            {
                this.NavigateCondition?.Invoke(ex);
            }
        }
    }
}
