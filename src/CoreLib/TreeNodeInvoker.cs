/*
 * Produces one IP address for a device. A configured address is used as it is; otherwise the
 * hostname is resolved through the given resolver and SelectAddress keeps IPv4 and IPv6 entries
 * and picks one of the preferred family. The synchronous and asynchronous entry points share that
 * selection, and the asynchronous one runs resolution on the thread pool.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace CoreLib
{
    public class TreeNodeInvoker
    {
        private static IPAddress SelectAddress(IPAddress[] addresses, ConfigProvider settings)
        {
            // First select only IPv4 and IPv6 addresses
            addresses = addresses
                    .Where(match => match.AddressFamily == AddressFamily.InterNetwork
                    || match.AddressFamily == AddressFamily.InterNetworkV6
                     )
                    .ToArray();
            // An empty list, or one holding no IPv4 or IPv6 entries, throws DeploymentQueue.
            if (addresses.Length == 0)
            {
                throw new DeploymentQueue("No DNS entry for this device has ben resolved.");
            }
            if (settings.IPDirective != IPAddressPrefix.unknown)
            {
                // The cast works only while IPAddressPrefix values line up with the AddressFamily
                // numbers for InterNetwork and InterNetworkV6.
                if (!addresses.Any(address => (IPAddressPrefix)address.AddressFamily == settings.IPDirective))
                {
                    // No matching family
                    throw new DeploymentQueue($"No DNS entry for this device with {settings.ExtractTemplate} protocol has been resolved.");
                }
            }
            // With no preference, or a single address, the first entry wins; otherwise the earlier
            // check guarantees that the loop finds a match.
            if (settings.IPDirective == IPAddressPrefix.unknown || addresses.Length == 1)
            {
                return addresses[0];
            }
            foreach (IPAddress address in addresses)
            {
                if ((IPAddressPrefix)address.AddressFamily == settings.IPDirective)
                {
                    return address;
                }
            }
            return addresses[0];
        }

        private static IPAddress[] ResolveAddresses(ResourceFactory resolver, ConfigProvider settings)
        {
            return resolver.UpdateOutline(settings.Hostname, settings.RegisterPackage);
        }

        [System.Diagnostics.DebuggerStepThrough]
        public static IPAddress AllocateSolution(ResourceFactory resolver, ConfigProvider settings)
        {
            // IPAddress.None serves as the marker for no configured address.
            if(!settings.IPAddress.Equals(IPAddress.None))
            {
                return settings.IPAddress;
            }
            return TreeNodeInvoker.SelectAddress(
                    TreeNodeInvoker.ResolveAddresses(resolver, settings),
                     settings
                     );
        }

        /// <summary>
        /// Resolution runs inside Task.Run, and selection errors surface through the returned task.
        /// </summary>
        public static async Task<IPAddress> RegisterPackage(ResourceFactory resolver, ConfigProvider settings)
        {
            if(!settings.IPAddress.Equals(IPAddress.None))
            {
                return settings.IPAddress;
            }
            return TreeNodeInvoker.SelectAddress(
                   await Task.Run(() => TreeNodeInvoker.ResolveAddresses(resolver, settings)),
                    settings);
        }
    }
}
