using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using CoreLib;
using Xunit;

namespace CoreLib.Tests
{
    /// <summary>
    /// Target strings resolved as a new trace resolves them, with a resolver that answers from a
    /// fixed list instead of DNS.
    /// </summary>
    public class TraceTargetTests
    {
        private class FixedResolver : ResourceFactory
        {
            private readonly IPAddress[] addresses;

            public FixedResolver(params IPAddress[] addresses)
            {
                this.addresses = addresses;
            }

            public string[] NavigateCondition(IPAddress address, bool uriPosition)
            {
                return new string[0];
            }

            public IPAddress[] UpdateOutline(string hostName, AddressFamily family)
            {
                return addresses;
            }
        }

        [Fact]
        public void TargetWithoutAddressIsReported()
        {
            var target = ConfigProvider.PrintAddin("nothing.invalid", true);

            Assert.Throws<DeploymentQueue>(() => TreeNodeInvoker.AllocateSolution(new FixedResolver(), target));
        }

        [Fact]
        public void ForcedVersionPicksThatFamily()
        {
            var target = ConfigProvider.PrintAddin("ipv6:host.test", true);
            var resolver = new FixedResolver(IPAddress.Loopback, IPAddress.IPv6Loopback);

            Assert.Equal(IPAddress.IPv6Loopback, TreeNodeInvoker.AllocateSolution(resolver, target));
            Assert.Throws<DeploymentQueue>(() => TreeNodeInvoker.AllocateSolution(new FixedResolver(IPAddress.Loopback), target));
        }

        [Fact]
        public void BatchReportsUnresolvableTargetAndCreatesNoTrace()
        {
            var batch = new BuilderStack(new FixedResolver(), new[] { "nothing.invalid" }, null, TimeSpan.FromSeconds(1), null);
            Exception reported = null;
            batch.AllocateSolution += (message, e) => reported = e;

            Assert.True(batch.RegisterTextFile().Wait(TimeSpan.FromSeconds(10)));

            Assert.IsType<DeploymentQueue>(reported.InnerException);
            Assert.Contains("nothing.invalid", reported.Message);
        }

        private class WaitingReverseResolver : ResourceFactory
        {
            public readonly ManualResetEventSlim Release = new ManualResetEventSlim(false);
            public int Lookups;

            public string[] NavigateCondition(IPAddress address, bool uriPosition)
            {
                Interlocked.Increment(ref Lookups);
                Release.Wait(TimeSpan.FromSeconds(10));
                return new[] { "first.test", "second.test" };
            }

            public IPAddress[] UpdateOutline(string hostName, AddressFamily family)
            {
                return new IPAddress[0];
            }
        }

        [Fact]
        public async Task ReverseLookupIsSharedWhileItRuns()
        {
            var resolver = new WaitingReverseResolver();
            var address = IPAddress.Parse("127.0.0.42");

            var first = SelectionResolver.NavigateCondition(resolver, address);
            var second = SelectionResolver.NavigateCondition(resolver, address);
            resolver.Release.Set();

            Assert.Same(first, second);
            Assert.Equal("first.test", await first);
            Assert.Equal(1, resolver.Lookups);
        }
    }
}
