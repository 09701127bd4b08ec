// Replaces SsdpRadar.FinderService: SSDP M-SEARCH over UDP multicast (239.255.255.250:1900), answers streamed as devices.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using System.Xml.Linq;

namespace SsdpRadar
{
    public static class FinderService
    {
        private static readonly IPEndPoint MulticastEndPoint = new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900);

        /// <summary>
        /// Sends searchCount M-SEARCH requests, one every searchInterval, and listens until
        /// listenTime has passed since the start or the token is cancelled. Each answering address
        /// is posted once, with its description when its LOCATION can be read; the block is
        /// completed at the end.
        /// </summary>
        public static BufferBlock<SsdpDevice> StreamDevices(int searchCount, TimeSpan searchInterval, TimeSpan listenTime, CancellationToken cancellationToken)
        {
            var devices = new BufferBlock<SsdpDevice>();
            Task.Run(async () =>
            {
                try
                {
                    await Search(devices, searchCount, searchInterval, listenTime, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                }
                catch (SocketException)
                {
                }
                finally
                {
                    devices.Complete();
                }
            });
            return devices;
        }

        private static async Task Search(BufferBlock<SsdpDevice> devices, int searchCount, TimeSpan searchInterval, TimeSpan listenTime, CancellationToken cancellationToken)
        {
            using (var listen = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            using (var client = new UdpClient(new IPEndPoint(IPAddress.Any, 0)))
            {
                listen.CancelAfter(listenTime);
                var seen = new HashSet<IPAddress>();
                var pending = new List<Task>();
                Task sending = SendSearches(client, searchCount, searchInterval, listen.Token);
                try
                {
                    while (!listen.IsCancellationRequested)
                    {
                        UdpReceiveResult received = await client.ReceiveAsync(listen.Token);
                        Dictionary<string, string> headers = ParseHeaders(Encoding.UTF8.GetString(received.Buffer));
                        if (headers == null || !seen.Add(received.RemoteEndPoint.Address))
                        {
                            continue;
                        }
                        var device = new SsdpDevice { RemoteEndPoint = received.RemoteEndPoint.Address };
                        string value;
                        if (headers.TryGetValue("SERVER", out value))
                        {
                            device.Server = value;
                        }
                        Uri location;
                        if (headers.TryGetValue("LOCATION", out value) && Uri.TryCreate(value, UriKind.Absolute, out location))
                        {
                            device.Location = location;
                        }
                        pending.Add(Describe(device, cancellationToken).ContinueWith(_ => devices.Post(device)));
                    }
                }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                {
                    // listening time is over
                }
                await Task.WhenAll(pending);
                try
                {
                    await sending;
                }
                catch (OperationCanceledException)
                {
                }
            }
        }

        private static async Task SendSearches(UdpClient client, int searchCount, TimeSpan searchInterval, CancellationToken token)
        {
            byte[] request = Encoding.ASCII.GetBytes("M-SEARCH * HTTP/1.1\r\nHOST: 239.255.255.250:1900\r\nMAN: \"ssdp:discover\"\r\nMX: 1\r\nST: ssdp:all\r\n\r\n");
            for (int i = 0; i < searchCount && !token.IsCancellationRequested; i++)
            {
                await client.SendAsync(request, request.Length, MulticastEndPoint);
                await Task.Delay(searchInterval, token);
            }
        }

        /// <summary>
        /// Reads an HTTP-style search answer; anything that is not a "200" answer gives null.
        /// </summary>
        internal static Dictionary<string, string> ParseHeaders(string text)
        {
            string[] lines = text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            if (lines.Length == 0 || !lines[0].StartsWith("HTTP/", StringComparison.OrdinalIgnoreCase) || !lines[0].Contains(" 200"))
            {
                return null;
            }
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string line in lines.Skip(1))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                {
                    headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
            }
            return headers;
        }

        /// <summary>
        /// Reads the friendly name from the device description; a device whose description cannot
        /// be read keeps a null Info.
        /// </summary>
        private static async Task Describe(SsdpDevice device, CancellationToken cancellationToken)
        {
            if (device.Location == null)
            {
                return;
            }
            try
            {
                using (var http = new HttpClient { Timeout = TimeSpan.FromSeconds(3) })
                {
                    string xml = await http.GetStringAsync(device.Location, cancellationToken);
                    XElement name = XDocument.Parse(xml).Descendants().FirstOrDefault(element => element.Name.LocalName == "friendlyName");
                    if (name != null)
                    {
                        device.Info = new DeviceInfo { FriendlyName = name.Value.Trim() };
                    }
                }
            }
            catch (Exception)
            {
                // no description: the device is still reported
            }
        }
    }
}
