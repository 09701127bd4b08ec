// Replaces Zeroconf.ZeroconfResolver: mDNS browsing and resolving, handed on to Makaretu.Dns.Multicast (MulticastService).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Makaretu.Dns;

namespace Zeroconf
{
    public static class ZeroconfResolver
    {
        /// <summary>
        /// Asks for all service types (DNS-SD "_services" query) and returns them grouped by type,
        /// each with the addresses of the hosts that announced it. The callback hears each
        /// (type, address) pair as it arrives.
        /// </summary>
        public static async Task<ILookup<string, string>> BrowseDomainsAsync(TimeSpan scanTime, int retries, int retryDelayMilliseconds, Action<string, string> callback, CancellationToken cancellationToken)
        {
            var found = new List<KeyValuePair<string, string>>();
            await Query(new[] { ServiceDiscovery.ServiceName }, scanTime, retries, retryDelayMilliseconds, cancellationToken, (args, record) =>
            {
                var pair = new KeyValuePair<string, string>(record.DomainName.ToString(), args.RemoteEndPoint.Address.ToString());
                lock (found)
                {
                    if (found.Contains(pair))
                    {
                        return;
                    }
                    found.Add(pair);
                }
                callback?.Invoke(pair.Key, pair.Value);
            });
            lock (found)
            {
                return found.ToLookup(pair => pair.Key, pair => pair.Value);
            }
        }

        /// <summary>
        /// Asks for the instances of the given service types and returns one host for each
        /// answering address, named by the first service instance it announced. The callback hears
        /// each host when it first answers.
        /// </summary>
        public static async Task<IReadOnlyList<IZeroconfHost>> ResolveAsync(IEnumerable<string> protocols, TimeSpan scanTime, int retries, int retryDelayMilliseconds, Action<IZeroconfHost> callback, CancellationToken cancellationToken)
        {
            var hosts = new Dictionary<string, IZeroconfHost>();
            DomainName[] names = protocols.Select(protocol => new DomainName(protocol)).ToArray();
            if (names.Length == 0)
            {
                return new List<IZeroconfHost>();
            }
            await Query(names, scanTime, retries, retryDelayMilliseconds, cancellationToken, (args, record) =>
            {
                string address = args.RemoteEndPoint.Address.ToString();
                var host = new ZeroconfHost { IPAddress = address, DisplayName = record.DomainName.Labels.FirstOrDefault() ?? record.DomainName.ToString() };
                lock (hosts)
                {
                    if (hosts.ContainsKey(address))
                    {
                        return;
                    }
                    hosts.Add(address, host);
                }
                callback?.Invoke(host);
            });
            lock (hosts)
            {
                return hosts.Values.ToList();
            }
        }

        /// <summary>
        /// Sends a PTR query for each name, retries times, listening scanTime after each round and
        /// pausing retryDelayMilliseconds between rounds; every PTR answer for one of the names is
        /// handed to onRecord.
        /// </summary>
        private static async Task Query(DomainName[] names, TimeSpan scanTime, int retries, int retryDelayMilliseconds, CancellationToken cancellationToken, Action<MessageEventArgs, PTRRecord> onRecord)
        {
            using (var mdns = new MulticastService())
            {
                mdns.AnswerReceived += (sender, args) =>
                {
                    foreach (PTRRecord record in args.Message.Answers.Concat(args.Message.AdditionalRecords).OfType<PTRRecord>())
                    {
                        if (names.Any(name => name.Equals(record.Name)))
                        {
                            onRecord(args, record);
                        }
                    }
                };
                mdns.Start();
                try
                {
                    for (int round = 0; round < Math.Max(1, retries); round++)
                    {
                        if (round > 0)
                        {
                            await Task.Delay(retryDelayMilliseconds, cancellationToken);
                        }
                        foreach (DomainName name in names)
                        {
                            mdns.SendQuery(name, DnsClass.IN, DnsType.PTR);
                        }
                        await Task.Delay(scanTime, cancellationToken);
                    }
                }
                finally
                {
                    mdns.Stop();
                }
            }
        }
    }
}
