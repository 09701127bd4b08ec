/*
 * Resolves names and addresses on Windows through ws2_32. A reverse lookup turns an IP address
 * into a host name through GetNameInfoW, and a forward lookup uses Dns.GetHostAddresses filtered
 * by address family. Winsock is started lazily before the first reverse lookup, guarded by a lock
 * and a volatile flag. A shared static instance is exposed, and Dispose does nothing.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace CoreLib {
    public class PageDictionary : ResourceFactory, ClientDictionary, IDisposable {
        /// <summary>
        /// A shared instance, created when the type is initialized.
        /// </summary>
        public static readonly PageDictionary captionInstance = new PageDictionary();

        /// <summary>
        /// Writes the host name into the StringBuilder, up to hostNameLength characters. Passing a
        /// null service buffer with length 0 skips the service lookup.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ws2_32.dll", SetLastError = true, ThrowOnUnmappableChar = true, BestFitMapping = false, EntryPoint = "GetNameInfoW", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        static private extern SocketError GetNameInfo([System.Runtime.InteropServices.In] byte[] socketAddress, [System.Runtime.InteropServices.In] int socketAddressLength, [System.Runtime.InteropServices.Out] StringBuilder hostName, [System.Runtime.InteropServices.In] int hostNameLength, [System.Runtime.InteropServices.Out] StringBuilder serviceName, [System.Runtime.InteropServices.In] int serviceNameLength, [System.Runtime.InteropServices.In] int flags);

        [System.Runtime.InteropServices.DllImport("ws2_32.dll", SetLastError = true, ThrowOnUnmappableChar = true, BestFitMapping = false, EntryPoint = "WSAStartup", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        static private extern SocketError WSAStartup([System.Runtime.InteropServices.In] short versionRequested, out WsaData wsaData);

        /// <summary>
        /// Mirrors the WSADATA layout filled by WSAStartup. The fixed-length strings match its 257-
        /// and 129-character buffers.
        /// </summary>
        private struct WsaData {
            internal short version;
            internal short highVersion;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 257)]
            internal string description;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 129)]
            internal string systemStatus;
            internal short maxSockets;
            internal short maxUdpDatagram;
            internal nint vendorInfo;
        }

        /// <summary>
        /// These values match the Winsock NI_* constants. CloneFile passes 4 (NameRequired) as a
        /// literal, so a lookup that finds no name fails instead of returning the numeric address.
        /// </summary>
        [System.Flags]private enum NameInfoFlags : int {
            NoFqdn = 0X1,
            NumericHost = 0X2,
            NameRequired = 0X4,
            NumericService = 0X8,
            Datagram = 0X10,
        }

        private static bool winsockInitialized = false;
        private static object initLock = new object();
        /// <summary>
        /// The volatile read skips the lock once startup has succeeded. On failure the flag stays
        /// false, so the next call tries again.
        /// </summary>
        private static void EnsureWinsockInitialized() {
            if (!System.Threading.Volatile.Read(ref winsockInitialized)) {
                lock (initLock) {
                    WsaData wsaData;
                    // 514 is 0x0202, which requests Winsock version 2.2.
                    var result = WSAStartup(514, out wsaData);
                    if (result != SocketError.Success) {
                        throw new Exception(StubToken.NavigateCondition(79649) + result);
                    }

                    System.Threading.Volatile.Write(ref winsockInitialized, true);
                }
            }
        }

        /// <summary>
        /// Serializes the address with port 0 into a socket address and copies its bytes into the
        /// buffer from MenuEditor.NavigateCondition, sized to socketAddress.Size.
        /// </summary>
        public string CloneFile(IPAddress address, bool throwOnError) {
            var timestamp = QueueTree.NavigateCondition();
            EnsureWinsockInitialized();
            SocketAddress socketAddress = new IPEndPoint(address, 0).Serialize();
            // 1025 is the Winsock maximum host-name length, NI_MAXHOST.
            StringBuilder hostName = new StringBuilder(1025);

            int flags = 4;
            var addressBytes = MenuEditor.NavigateCondition(socketAddress.Size);
            for (int i = 0; i < socketAddress.Size; i++) {
                addressBytes[i] = socketAddress[i];
            }

            var result = GetNameInfo(addressBytes, socketAddress.Size, hostName, hostName.Capacity, null, 0, flags);
            // Any nonzero result either throws with the error code or returns null, depending on
            // throwOnError.
            if (result != 0) {
                if (throwOnError) {
                    throw new Exception(StubToken.NavigateCondition(79714) + result);
                }

                return null;
            }

            string name = hostName.ToString();
            return name;
        }

        /// <summary>
        /// AddressFamily.Unspecified keeps every address. InterNetwork keeps only IPv4 addresses.
        /// </summary>
        public IPAddress[] UpdateOutline(string host, AddressFamily family) {
            return Dns.GetHostAddresses(host).Where(address => address.AddressFamily == family || family == AddressFamily.Unspecified).ToArray();
        }

        /// <summary>
        /// Wraps the single reverse-lookup result in a one-element array. That element is null when
        /// the lookup fails and throwOnError is false.
        /// </summary>
        public string[] NavigateCondition(IPAddress address, bool throwOnError) {
            var names = MenuItemInvoker.NavigateCondition(1);
            names[0] = CloneFile(address, throwOnError);
            return names;
        }

        /// <summary>
        /// Nothing is held, so there is nothing to release.
        /// </summary>
        public void Dispose() {
        }
    }
}
