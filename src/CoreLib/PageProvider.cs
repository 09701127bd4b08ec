/*
 * Runs one device-discovery session for a request and streams what it finds back over the client.
 * The constructor arms a 20-second timer and starts the discovery engine, and discovery itself
 * begins only once the engine's NavigateCondition task has finished. Found devices are gathered
 * into half-second batches, reduced to one entry per IP and posted as an LndDataMessage tagged
 * with the request's IDs. The NavigateCondition event fires when the timer runs out,
 * RegisterPackage restarts the timer, and Dispose cancels the token whose callback tears down the
 * subscription, the stream and the timer.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using MagHubClient;
using MagHubShared.Messaging.Messages.MagnetoMessages;
using MagHubShared.Messaging.Messages.SentinelMessages;
using MacAddressVendorLookup;
using Utils;

namespace CoreLib
{
    internal class PageProvider : IDisposable
    {
        private readonly LndRequestMessage _request;
        private readonly ToolboxStream _discovery;
        private readonly SentinelClient _client;
        private IDisposable _timeout;

        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();

        public PageProvider(LndRequestMessage request, SentinelClient client, ToolboxStream discovery)
        {
            _request = request;
            _client = client;
            _discovery = discovery;

            // The timer is armed before discovery starts, so the timeout counts from construction.
            RegisterPackage();

            _discovery.DeviceDiscoveryEngine.UpdateOutline();
            // ContinueWith runs whether the task succeeded, faulted or was cancelled, so discovery
            // starts in each case.
            Task vendorLookupTask = _discovery.DeviceDiscoveryEngine.NavigateCondition.ContinueWith(OnVendorLookupReady);
        }

        public event Action NavigateCondition;

        #region override

        private void StartDiscovery()
        {
            // The request's protocol switches are copied onto the stream's components before the
            // stream is started.
            _discovery.childUserData.NavigateCondition = _request.UseProtocolArp;
            _discovery.captionInstance.NavigateCondition = _request.UseProtocolSubnetPing;
            _discovery.variableHeader.NavigateCondition = _request.UseProtocolSsdp;
            _discovery.uriPosition.NavigateCondition = _request.UseProtocolZeroconf;

            // The subscription is made before _discovery.CloseDialog() runs, so notifications
            // raised from that call onward are caught.
            var deviceSubscription = Observable.FromEvent<ChangeNotificationHandler, TreeNodeEditor>(
                    handler => this._discovery.RegisterPackage += handler,
                    handler => this._discovery.RegisterPackage -= handler)
                .Select(x => new LndDeviceData()
                {
                    IP = x.Item.IPString,
                    Hostname = x.Item.IncreaseTextFile,
                    MacAddress = x.Item.MacAddressString,
                    MacVendorInfo = x.Item.RegisterPackage,
                    ResponseLatency = x.Item.CloneFile,
                    Descriptions = x.Item.CloseDialog?.ToArray() ?? new string[] { },
                    DiscoveryProtocols = x.Item.RegisterTextFile?.ToArray() ?? new string[] { },
                })
                .Buffer(TimeSpan.FromMilliseconds(500))
                .Subscribe(devices =>
                {
                    if (devices.Any())
                    {
                        // Within a batch, several reports for one IP collapse to the last one
                        // received. For example, two updates for the same address within 500 ms
                        // send only the later one.
                        SendDevices(devices
                            .GroupBy(device => device.IP)
                            .Select(group => group.Last())
                            .ToArray());
                    }
                });

            _discovery.CloseDialog();

            // If Dispose has already cancelled the token, Register runs this callback immediately.
            _cancellation.Token.Register(() =>
            {
                deviceSubscription.Dispose();
                _discovery.Dispose();
                _timeout?.Dispose();
            });
        }

        private void SendDevices(LndDeviceData[] devices)
        {
            // When there is no client, the batch is dropped.
            _client?.PostOutboundMessage(new LndDataMessage()
            {
                SentinelID = _client.SentinelID,
                LndDevices = devices,
                MagnetoUniqueID = _request.MagnetoUniqueID,
                RequestGuid = _request.RequestGuid
            });
        }

        public void RegisterPackage()
        {
            _timeout?.Dispose();
            // Observable.Timer emits a single tick after 20 seconds. Disposing the old
            // subscription first makes each call restart the countdown rather than add a second
            // timer.
            _timeout = Observable.Timer(TimeSpan.FromSeconds(20)).Subscribe(OnTimeout);
        }

        public void Dispose()
        {
            // All teardown runs through the callback registered in StartDiscovery, so a cancel
            // before that point only marks the token.
            _cancellation.Cancel();
        }

        private void OnVendorLookupReady(Task<AddressMatcher> vendorLookupTask)
        {
            StartDiscovery();
        }

        private void OnTimeout(long tick)
        {
            // Subscribers learn of the timeout only through this event, because the provider does
            // not dispose itself here.
            NavigateCondition?.Invoke();
        }

        #endregion

    }
}
