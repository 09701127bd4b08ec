/*
 * Sets up a background scan over every address on the subnets of the local IPv4 interfaces and
 * hands the caller the block that receives its results. The entry method takes a snapshot of the
 * active interfaces at once. It builds a lazy sequence of destination/source address pairs, stores
 * it with the factory, error callback and token on a PluginService, and starts that service on the
 * thread pool. The service's own scanning happens in PluginService.NavigateCondition, and it fills
 * the shared unbounded BufferBlock of ComponentTree results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Utils;

namespace CoreLib
{
    public static partial class GroupHelper
    {
        /// <summary>
        /// Starts the scan in the background and returns the block that receives its results.
        /// </summary>
        /// <param name="factory">A function delegate that creates the object that performs the scan.</param>
        /// <param name="onError">A function delegate that receives errors.</param>
        /// <param name="cancellationToken">Cancellation token</param>
        public static BufferBlock<ComponentTree> NavigateCondition(Func<AspectList> factory, Action<Exception> onError, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Every field the background run reads is set before Task.Run starts it, so the
            // service is fully built when it begins.
            var plugService = new PluginService()
            {
                Factory = factory,
                Token = cancellationToken,
                OnError = onError,

                Results = new BufferBlock<ComponentTree>()
                {
                    // unbounded capacity
                },
                PendingTasks = new List<Task<bool>>(),
            };
            // ToArray enumerates the interfaces now, on the calling thread, so the set scanned is
            // fixed at call time even though the pairs built from it are lazy.
            var addresses = GetActiveInterfaces()
               .ToArray();
            // GetAddressPairs is an iterator: nothing runs until the service enumerates
            // AddressPairs, and each enumeration computes the pairs again.
            var sourceDestinationTuples = GetAddressPairs(addresses);

            plugService.AddressPairs = sourceDestinationTuples;
            plugService.Ready = new ManualResetEventSlim();

            // The task is not awaited, so exceptions from it do not surface here, and results
            // reach the caller only through the returned block.
            Task.Run(() => plugService.NavigateCondition());

            return plugService.Results;
        }

        /// <summary>
        /// Enumerates a tuple of destination and source IPAddress objects for every address
        /// on the subnet of each unicast address of the given interfaces.
        /// </summary>
        private static IEnumerable<Tuple<IPAddress, IPAddress>> GetAddressPairs(NetworkInterfaceAddresses[] interfaces)
        {
            foreach (var @interface in interfaces)
            {
                foreach (var unicastAddress in @interface.IPAddresses)
                {
                    // The null-conditional chain and the check below skip entries that lack an
                    // address or an IPv4 mask.
                    var sourceIPAddress = unicastAddress?.Address;
                    var sourceBytes = sourceIPAddress?.GetAddressBytes();
                    var maskBytes = unicastAddress?.IPv4Mask?.GetAddressBytes();

                    if (sourceBytes == null || maskBytes == null)
                    {
                        continue;
                    }

                    var maskBits = new BitArray(maskBytes.Reverse().ToArray())
                       .OfType<bool>()
                       .Reverse()
                       .ToArray();
                    // Host bits are the mask length minus its leading run of ones, so a /24 mask
                    // gives 32 - 24 = 8.
                    var hostBits = maskBits.Length - maskBits.TakeWhile(x => x).Count();

                    foreach (var destinationIPAddress in BuilderSiteBitmapScope.UpdateOutline(sourceIPAddress, hostBits))
                    {
                        // Each tuple puts the destination first and the source second.
                        yield return System.Tuple.Create(destinationIPAddress, sourceIPAddress);
                    }
                }
            }
        }

        /// <summary>
        /// Enumerates the operational, non-loopback interfaces that have an IPv4 gateway,
        /// together with their IPv4 unicast addresses.
        /// </summary>
        private static IEnumerable<NetworkInterfaceAddresses> GetActiveInterfaces()
        {
            foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Interfaces that are not up, or that are loopback, are skipped.
                if (networkInterface.OperationalStatus != OperationalStatus.Up
                    || networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                {
                    continue;
                }

                var properties = networkInterface.GetIPProperties();
                // Only interfaces with at least one IPv4 gateway are kept.
                if (!properties.GatewayAddresses.Any(gateway => gateway.Address.AddressFamily == AddressFamily.InterNetwork))
                {
                    continue;
                }

                var unicastAddresses = properties.UnicastAddresses
                   .Where(unicast => unicast.Address.AddressFamily == AddressFamily.InterNetwork)
                   .ToArray();
                if (unicastAddresses.Length == 0)
                {
                    continue;
                }

                yield return new NetworkInterfaceAddresses()
                {
                    NetworkInterface = networkInterface,
                    IPAddresses = unicastAddresses,
                };
            }
        }

        internal class NetworkInterfaceAddresses
        {
            public NetworkInterface NetworkInterface { get; set; }

            public UnicastIPAddressInformation[] IPAddresses { get; set; }
        }

        private sealed partial class PluginService
        {
            public Func<AspectList> Factory;
            public IEnumerable<Tuple<IPAddress, IPAddress>> AddressPairs;
            public CancellationToken Token;
            public ManualResetEventSlim Ready;
            public BufferBlock<ComponentTree> Results;
            public List<Task<bool>> PendingTasks;
            public Action<Exception> OnError;

            /// <summary>
            /// Reading task.Result blocks until the task finishes and throws an AggregateException
            /// if it faulted. Post returns false when the block declines the item, for example
            /// after the block has been completed.
            /// </summary>
            public bool PostResult(Task<ComponentTree> task)
            {
                return Results.Post(task.Result);
            }
        }
    }
}
