// Stand-in for the product's licence server (not rebuilt here): a plain HTTP listener on loopback that refuses every request with 403.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LicenseServer
{
    /// <summary>
    /// Listens on 127.0.0.1 on a free port. Every request is read and answered
    /// "403 Forbidden"; nothing is ever granted.
    /// </summary>
    public sealed class LicenseServerStandIn : IDisposable
    {
        readonly TcpListener listener;
        readonly CancellationTokenSource stop = new CancellationTokenSource();
        int requestCount;

        public LicenseServerStandIn()
        {
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            Task.Run(AcceptLoop);
        }

        /// <summary>
        /// Address to point the licence client at.
        /// </summary>
        public string Url { get; private set; }

        /// <summary>
        /// Requests refused so far.
        /// </summary>
        public int RequestCount => Volatile.Read(ref requestCount);

        async Task AcceptLoop()
        {
            while (!stop.IsCancellationRequested)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync(stop.Token).ConfigureAwait(false);
                }
                catch (Exception ex) when (ex is OperationCanceledException || ex is ObjectDisposedException || ex is SocketException)
                {
                    return;
                }
                _ = Task.Run(() => Refuse(client));
            }
        }

        async Task Refuse(TcpClient client)
        {
            using (client)
            {
                try
                {
                    var stream = client.GetStream();
                    var reader = new StreamReader(stream, Encoding.ASCII, false, 1024, true);
                    int contentLength = 0;
                    string line;
                    while (!string.IsNullOrEmpty(line = await reader.ReadLineAsync().ConfigureAwait(false)))
                    {
                        if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                            int.TryParse(line.Substring(15).Trim(), out contentLength);
                    }
                    var body = new char[contentLength];
                    int read = 0;
                    while (read < contentLength)
                    {
                        int n = await reader.ReadAsync(body, read, contentLength - read).ConfigureAwait(false);
                        if (n == 0)
                            break;
                        read += n;
                    }
                    Interlocked.Increment(ref requestCount);
                    byte[] text = Encoding.ASCII.GetBytes("refused");
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 403 Forbidden\r\nContent-Type: text/plain\r\nContent-Length: " + text.Length + "\r\nConnection: close\r\n\r\n");
                    await stream.WriteAsync(head, 0, head.Length).ConfigureAwait(false);
                    await stream.WriteAsync(text, 0, text.Length).ConfigureAwait(false);
                }
                catch (IOException)
                {
                }
            }
        }

        public void Dispose()
        {
            stop.Cancel();
            listener.Stop();
        }
    }
}
