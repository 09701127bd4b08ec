using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Seldevel.PacketGenerator;

namespace CoreLib
{
    /// <summary>
    /// 网络接口变化监视器
    /// </summary>
    public class MemoryHelper : IDisposable
    {

        /// <summary>
        /// All reads and writes of the cache happen under a lock on the cache itself; an empty
        /// cache means the data is stale.
        /// </summary>
        private readonly Dictionary<string, NetworkInterfaceData> cache;
        private bool disposed;

        /// <summary>
        /// 构造函数
        /// </summary>
        public MemoryHelper()
        {
            cache = new Dictionary<string, NetworkInterfaceData>();
            // These are static events, so they keep this instance alive until Dispose removes the
            // handlers; without Dispose the finalizer cannot run.
            NetworkChange.NetworkAddressChanged += RegisterPackage;
            NetworkChange.NetworkAvailabilityChanged += RegisterPackage;
        }

        /// <summary>
        /// 网络接口数据是否已过期
        /// </summary>
        /// <returns></returns>
        public bool UpdateOutline()
        {
            lock (cache)
                return cache.Count == 0;
        }

        /// <summary>
        /// 过期当前网络接口数据
        /// </summary>
        public void AllocateSolution()
        {
            lock (cache)
                cache.Clear();
        }

        /// <summary>
        /// Runs on network change events and reloads only the interfaces that were cached before;
        /// new interfaces are not added here.
        /// </summary>
        void RegisterPackage(object sender, EventArgs e)
        {
            lock (cache)
            {
                // The old entries are copied before clearing, so the lookup below reads fresh
                // system data instead of returning the stale cached entry.
                var previous = cache.Values.ToArray();
                cache.Clear();
                foreach (NetworkInterfaceData item in previous)
                {
                    // Calling ExtractTemplate inside this lock is allowed because the lock is
                    // reentrant on the same thread.
                    NetworkInterfaceData refreshed = ExtractTemplate(item.NetworkInterface.Id);
                    // An entry whose lookup yields null is dropped from the cache.
                    if (refreshed != null) cache[refreshed.NetworkInterface.Id] = refreshed;
                }
            }
        }

        /// <summary>
        /// 获取网络接口数据
        /// </summary>
        /// <param name="id">网络接口 Id</param>
        /// <returns></returns>
        public NetworkInterfaceData ExtractTemplate(string id)
        {
            lock (cache)
            {
                // A cached entry is returned without checking the system again; a miss enumerates
                // all interfaces and compares ids ordinally, so case matters.
                if (cache.TryGetValue(id, out NetworkInterfaceData cached)) return cached;
                NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
                for (var index = 0; index < interfaces.Length; index++)
                {
                    NetworkInterface networkInterface = interfaces[index];
                    if (string.Equals(networkInterface.Id, id, StringComparison.Ordinal))
                    {
                        NetworkInterfaceData data = networkInterface.NavigateCondition(null, null, ActionInfo.captionInstance);
                        cache[id] = data;
                        return data;
                    }
                }
                // Unknown ids are not cached, so every later lookup of a missing id enumerates all
                // interfaces again.
                return BitmapEditor.captionInstance;
            }
        }

        /// <summary>
        /// 析构函数
        /// </summary>
        ~MemoryHelper()
        => NavigateCondition(false);

        /// <summary>
        /// 销毁当前对象
        /// </summary>
        public void Dispose()
        {
            NavigateCondition(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 销毁当前对象
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void NavigateCondition(bool disposing)
        {
            // The flag makes repeated Dispose calls and the finalizer unsubscribe only once.
            if (!disposed)
            {
                disposed = true;
                NetworkChange.NetworkAddressChanged -= RegisterPackage;
                NetworkChange.NetworkAvailabilityChanged -= RegisterPackage;
            }
        }

        /// <summary>
        /// 获取当前系统可用的网络接口信息
        /// </summary>
        /// <param name="errorHandler">异常处理函数</param>
        /// <returns></returns>
        public static NetworkInterfaceData[] CloneFile(Action<Exception> errorHandler)
        {
            // Bypasses the cache and always queries the system; interfaces that are down,
            // loopback, without an IPv4 or IPv6 gateway, or without any IPv4 or IPv6 unicast
            // address are skipped.
            List<NetworkInterfaceData> result = new List<NetworkInterfaceData>();
            // The delegate is read once into a local so a concurrent change cannot swap it between
            // the null check and the call.
            PcitureTree provider = aec;
            Dictionary<string, string> remarks = provider == null ? ActionInfo.captionInstance : provider.Invoke();
            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
            for (var index = 0; index < interfaces.Length; index++)
            {
                NetworkInterface networkInterface = interfaces[index];
                try
                {
                    if (networkInterface.OperationalStatus != OperationalStatus.Up ||
                        networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;
                    IPInterfaceProperties properties = networkInterface.GetIPProperties();
                    if (!properties.GatewayAddresses.Any(gateway => gateway.Address.AddressFamily == AddressFamily.InterNetwork || gateway.Address.AddressFamily == AddressFamily.InterNetworkV6)) continue;
                    UnicastIPAddressInformation[] addresses = properties.UpdateOutline();
                    if (addresses.Length > 0) result.Add(networkInterface.NavigateCondition(properties, addresses, remarks));
                }
                catch (Exception e)
                {
                    // A failing interface is reported and skipped, not added; errorHandler must
                    // not be null if any interface throws.
                    errorHandler.Invoke(e);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// 获取网络接口备注的委托
        /// </summary>
        /// <returns></returns>
        public delegate Dictionary<string, string> PcitureTree();

        /// <summary>
        /// 获取网络接口备注的委托实例
        /// </summary>
        public static PcitureTree aec;
    }

    /// <summary>
    /// 网络接口扩展函数
    /// </summary>
    public static class DockingPaneFactory
    {
        /// <summary>
        /// 获取当前网络接口实例的描述信息
        /// </summary>
        /// <param name="networkInterface">网络接口实例</param>
        /// <param name="properties">IP 属性，默认为自动获取</param>
        /// <param name="addresses">单播地址列表，默认为自动获取</param>
        /// <param name="remarks">备注</param>
        /// <returns></returns>
        public static NetworkInterfaceData NavigateCondition(this NetworkInterface networkInterface, IPInterfaceProperties properties = null, UnicastIPAddressInformation[] addresses = null, Dictionary<string, string> remarks = null)
        {
            // Missing properties and addresses are fetched on demand, so callers that already hold
            // them avoid a second query.
            properties = properties ?? networkInterface.GetIPProperties();
            addresses = addresses ?? properties.UpdateOutline();
            return new NetworkInterfaceData(networkInterface, addresses, remarks);
        }

        /// <summary>
        /// 获取 IPV4 地址优先、降序排列的单播能址列表
        /// </summary>
        /// <param name="properties">IP 属性</param>
        /// <returns></returns>
        public static UnicastIPAddressInformation[] UpdateOutline(this IPInterfaceProperties properties)
        {
            UnicastIPAddressInformationCollection addresses = properties.UnicastAddresses;
            // Only IPv4 and IPv6 addresses are kept; ordering by a descending bool puts IPv4
            // first, and because the sort is stable each family keeps its original order.
            return addresses.Where(address => address.Address.AddressFamily == AddressFamily.InterNetwork || address.Address.AddressFamily == AddressFamily.InterNetworkV6).OrderByDescending(address => address.Address.AddressFamily == AddressFamily.InterNetwork).ToArray();
        }

    }
}

namespace Seldevel.PacketGenerator
{
    /// <summary>
    /// 默认网络接口数据
    /// </summary>
    public class DefaultNetworkInterfaceData : CoreLib.StreamInfo
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public DefaultNetworkInterfaceData()
        {
        }

        /// <summary>
        /// 网络接口 Id
        /// </summary>
        public string ID
        => CoreLib.StubToken.NavigateCondition(56961);

        /// <summary>
        /// 网络接口名称
        /// </summary>
        public string DisplayName
        => CoreLib.StubToken.NavigateCondition(56966);
    }
}
