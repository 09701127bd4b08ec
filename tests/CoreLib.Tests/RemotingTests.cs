using System;
using System.Text;
using System.Threading.Tasks;
using CoreLib;
using Remoting;
using Seldevel.Controller;
using Seldevel.Model;
using Xunit;

namespace CoreLib.Tests
{
    public class RemotingTests : IDisposable
    {
        public class Progress : IProgressChangedEventArgs
        {
            public float ProgressPercent { get; set; }
            public string StatusMessage { get; set; }
        }

        /// <summary>Server progress object as the ping server hands it out (its proxy is ProgressInfoProxy).</summary>
        [HasSurrogateType(typeof(ProgressInfoProxy))]
        public class ProgressService : RemotableService, IProgressInfo
        {
            public ProgressService(IServerTransport transport) : base(transport, "ProgressInfo", false)
            {
                LoaderID = Guid.NewGuid().ToString();
            }

            public event ClientToken ProgressChanged;

            public string LoaderID { get; }

            public void Cancel()
            {
                ProgressChanged?.Invoke(new Progress { ProgressPercent = 100f, StatusMessage = "cancelled" });
            }
        }

        public class RootService : RemotableService
        {
            public RootService(IServerTransport transport) : base(transport, "Root", true)
            {
            }

            public ProgressService LastProgress;

            public IProgressInfo CreateProgressInfo()
            {
                LastProgress = new ProgressService(Transport);
                return LastProgress;
            }

            public void Fail(string why)
            {
                throw new InvalidOperationException(why);
            }
        }

        readonly TcpServerTransport server;
        readonly TcpClientTransport client;
        readonly RootService root;

        public RemotingTests()
        {
            ContractHelper.Init(ConstructType.ServerAndClient, new[] { typeof(RemotingTests).Assembly, typeof(ProgressInfoProxy).Assembly });
            server = new TcpServerTransport(0);
            server.Start();
            root = new RootService(server);
            client = new TcpClientTransport(server.Port);
        }

        public void Dispose()
        {
            client.Dispose();
            server.Dispose();
        }

        [Fact]
        public async Task ProxyHandedOutByServerCallsServiceAndReceivesItsEvent()
        {
            var rootProxy = new Remotable("Root", client);
            var progress = rootProxy.DoRemoteFunction<ProgressInfoProxy>(rootProxy.GetMemberName("CreateProgressInfo"));
            var received = new TaskCompletionSource<IProgressChangedEventArgs>();
            progress.ProgressChanged += e => received.TrySetResult(e);

            Assert.Equal(root.LastProgress.LoaderID, progress.LoaderID);
            progress.Cancel();

            var args = await received.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal("cancelled", args.StatusMessage);
            Assert.Equal(100f, args.ProgressPercent);
        }

        [Fact]
        public void RemoteExceptionArrivesAsItsOwnType()
        {
            var rootProxy = new Remotable("Root", client);
            var e = Assert.Throws<InvalidOperationException>(() => rootProxy.DoRemoteFunction("Fail", "no such session"));
            Assert.Equal("no such session", e.Message);
        }
    }
}
