// Stand-in for the Cloud Connect web service (licence activation and agent links of the cloud hub; not rebuilt here): a plain HTTP listener on loopback that refuses every request.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CloudConnect
{
    /// <summary>
    /// Listens on 127.0.0.1 on a free port. Every request is answered with the service's
    /// refusal, <c>{"Success":false,"ErrorMessage":...}</c>; nothing is ever activated.
    /// </summary>
    public sealed class CloudConnectStandIn : IDisposable
    {
        public const string RefusalMessage = "Cloud Connect is not available on this machine";

        readonly HttpListener listener = new HttpListener();
        int requestCount;

        public CloudConnectStandIn()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(AcceptLoop);
        }

        /// <summary>
        /// Address to point the Cloud Connect setting at.
        /// </summary>
        public string Url { get; private set; }

        /// <summary>
        /// Requests refused so far.
        /// </summary>
        public int RequestCount => Volatile.Read(ref requestCount);

        async Task AcceptLoop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    return;
                }
                Interlocked.Increment(ref requestCount);
                var body = Encoding.UTF8.GetBytes("{\"Success\":false,\"ErrorMessage\":\"" + RefusalMessage + "\"}");
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
