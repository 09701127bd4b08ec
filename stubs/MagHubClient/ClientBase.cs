// Replaces MagHubClient.ClientBase (the cloud hub client library's connection test, not served by any registry); only the member callers use.
using System;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace MagHubClient
{
    public static class ClientBase
    {
        /// <summary>
        /// True when a WebSocket to the address opens within 10 seconds; any failure (bad
        /// address, refused, timed out) gives false.
        /// </summary>
        public static async Task<bool> TestWebSockets(string url)
        {
            try
            {
                using (var socket = new ClientWebSocket())
                using (var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
                {
                    await socket.ConnectAsync(new Uri(url), timeout.Token).ConfigureAwait(false);
                    await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, timeout.Token).ConfigureAwait(false);
                    return true;
                }
            }
            catch (Exception ex) when (ex is UriFormatException || ex is ArgumentException || ex is WebSocketException || ex is OperationCanceledException)
            {
                return false;
            }
        }
    }
}
