/*
 * Resolves host names to IP addresses, and addresses back to host names, by calling the C
 * library's getaddrinfo and getnameinfo through P/Invoke. Two sequential structs mirror the native
 * IPv4 and IPv6 socket addresses and fill their leading bytes per platform. They share an
 * interface so a result of either family converts back to an IPAddress. Forward lookups yield a
 * status-plus-address record, which UpdateOutline turns into exceptions, while reverse lookups
 * yield null on failure. The lookups are static and keep no state, so Instance only serves as a
 * shared entry point.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

using Remoting;

namespace CoreLib
{
    public class AddinSite : ResourceFactory, ClientDictionary, IDisposable
    {
        public static AddinSite Instance = new AddinSite();

        /// <summary>
        /// Address is set only when Result is OK.
        /// </summary>
        public class VectorTable
        {
            public IPAddress Address { get; set; }
            public ComponentCollection Result { get; set; }
        }

        /// <summary>
        /// The overloads differ only in the struct passed by reference, so the marshaller can hand
        /// either socket-address layout to the same native function.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        static extern int getnameinfo(ref EditorEditor sa, int salen, StringBuilder host, int hostlen, IntPtr serv, int servlen, int flags);

        [DllImport("libc", SetLastError = true)]
        static extern int getnameinfo(ref LineDictionary sa, int salen, StringBuilder host, int hostlen, IntPtr serv, int servlen, int flags);

        /// <summary>
        /// The last argument is a buffer into which getaddrinfo writes the pointer to its native
        /// result list.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        static extern int getaddrinfo(string hostname, IntPtr srevice, ref MenuDesigner hints, IntPtr result);

        /// <summary>
        /// Values are cast straight from getaddrinfo's return code, so an unlisted code still
        /// becomes a non-OK value that prints as its number.
        /// </summary>
        public enum ComponentCollection : int
        {
            OK = 0,
            Failed = 1,
            FailedNoHost = 7,
            FailedWithCode = 8
        }

        /// <summary>
        /// Mirror of the native addrinfo record; the field order must match because the record is
        /// read from native memory.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct MenuDesigner
        {
            public int Flags;
            public int Family;
            public int SockType;
            public int Protocol;
            public uint AddressLength;
            public IntPtr CanonicalName;
            public IntPtr SocketAddress;
            public IntPtr Next;
        }

        /// <summary>
        /// The fields take 1+1+2+4+8 = 16 bytes, the native IPv4 socket-address size passed to
        /// getnameinfo as the address length.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct LineDictionary : ActionManager
        {
            public byte Length;
            public byte Family;
            public ushort Port;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] Address;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] Zero;

            public LineDictionary(IPAddress address)
            {
                // Linux's sockaddr has no length byte: its 16-bit family field takes both bytes.
                this.Length = Linux ? (byte)AF_INET : (byte)16;          // SizeOf(struct)
                // On a little-endian Linux host the bytes 2 then 0 read back as the 16-bit family
                // value 2.
                this.Family = Linux ? (byte)0 : (byte)2;             // AF_INET
                this.Port = 0;                            // (unused)

                // GetAddressBytes yields 4 bytes for IPv4, matching SizeConst; Zero pads the
                // struct out to 16 bytes.
                this.Address = address.GetAddressBytes();   // Fill in actual IP-address bytes (len 4)
                this.Zero = new byte[8];                   // Unused
            }

            public IPAddress NavigateCondition()
            {
                return new IPAddress(this.Address);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct EditorEditor : ActionManager
        {
            public byte Length;
            public byte Family;
            public ushort Port;
            public uint FlowInfo;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] Address;
            public uint ScopeId;

            public EditorEditor(IPAddress address)
            {
                this.Length = 28; // SizeOf(struct)
                // On Linux both leading bytes form one 16-bit family field, so Length carries the
                // family value and Family holds the zero high byte.
                if (Linux)
                {
                    this.Length = 10; // AF_INET6 Linux, in the 16-bit family field
                    this.Family = 0;
                }
                else if (PackageLoader.RegisterPackage)
                    this.Family = AF_INET6;  // AF_INET6
                else
                    this.Family = 23;   // AF_INET6 WIN

                this.Port = 0;                    // Unused
                this.FlowInfo = 0;                    // Unused

                this.Address = address.GetAddressBytes();   // IP-address bytes
                // Convert.ToUInt32 throws OverflowException if the scope id exceeds the uint
                // range.
                this.ScopeId = Convert.ToUInt32(address.ScopeId); // Interface scope id (rarely used)
            }

            /// <summary>
            /// Only the 16 address bytes are used, so ScopeId is not carried into the result.
            /// </summary>
            public IPAddress NavigateCondition()
            {
                return new IPAddress(this.Address);
            }
        }

        /// <summary>
        /// Perform a reverse DNS lookup of an IP address.
        /// </summary>
        /// <param name="ip">IP address to resolve</param>
        /// <param name="throwOnUnsupported">Specifies whether an unsupported address family throws instead of returning null</param>
        /// <returns>Hostname of IP address, or null if it could not be resolved</returns>
        /// <exception cref="ArgumentException">Generated for an unsupported address family when requested</exception>
        static string CloneFile(IPAddress ip, bool throwOnUnsupported)
        {
            StringBuilder host = new StringBuilder(1024);

            int lookupResult = -1;
            // Obtain host information
            if (ip.AddressFamily == AddressFamily.InterNetwork)
            {
                LineDictionary sin = new LineDictionary(ip);
                int sinSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(LineDictionary));

                // NI_NAMEREQD makes getnameinfo fail when no name exists instead of writing the
                // numeric address text, so callers get null rather than the IP echoed back.
                lookupResult = getnameinfo(ref sin, sinSize, host, host.Capacity, IntPtr.Zero, 0,
                                           NI_NAMEREQD);
            }
            else if (ip.AddressFamily == AddressFamily.InterNetworkV6)
            {
                EditorEditor sin = new EditorEditor(ip);
                int sinSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(EditorEditor));

                lookupResult = getnameinfo(ref sin, sinSize, host, host.Capacity, IntPtr.Zero, 0,
                                           NI_NAMEREQD);
            }
            else
            {
                if (throwOnUnsupported)
                    throw new ArgumentException("Only supports IPv4 and IPv6");
                else
                    return null;
            }

            if (lookupResult != 0)
                return null;

            return host.ToString();
        }

        /// <summary>
        /// Turns the status record into exceptions: FailedWithCode names the host, other non-OK
        /// codes show the status, and success returns a one-element array holding the first address
        /// found.
        /// </summary>
        public IPAddress[] UpdateOutline(string hostname, AddressFamily family)
        {
            VectorTable addr = ExtractTemplate(hostname, family);
            if (addr.Result == ComponentCollection.FailedWithCode)
                throw new DeploymentQueue($"Couldn't resolve {hostname}");

            if (addr.Result != ComponentCollection.OK)
                throw new DeploymentQueue($"Error: {addr.Result}");

            return new IPAddress[] { addr.Address };
        }

        /// <summary>
        /// The array always has one element, which is null when the lookup fails or when the family
        /// is unsupported and no exception is requested.
        /// </summary>
        public string[] NavigateCondition(IPAddress ip, bool throwOnUnsupported)
        {
            return new string[] { CloneFile(ip, throwOnUnsupported) };
        }

        /// <summary>
        /// Resolve a hostname into an IP address.
        /// </summary>
        /// <remarks>
        /// Uses getaddrinfo()
        /// </remarks>
        /// <param name="host">Hostname to resolve</param>
        /// <param name="family">Address family to use when resolving hostname</param>
        /// <returns>Lookup result holding the status and, on success, the IP-address of the hostname</returns>
        static VectorTable ExtractTemplate(string host, AddressFamily family)
        {
            VectorTable res = new VectorTable();

            // The block is sized as a whole addrinfo record, which is large enough to hold the
            // result pointer that getaddrinfo writes.
            IntPtr pAddrInfoOut = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(typeof(MenuDesigner)));
            MenuDesigner sin = new MenuDesigner();
            sin.SockType = (int)SocketType.Dgram;

            sin.Family = family == AddressFamily.InterNetwork ? AF_INET : family == AddressFamily.InterNetworkV6 ? AF_INET6 : 0;

            int lookupStatus = getaddrinfo(host, IntPtr.Zero, ref sin, pAddrInfoOut);

            res.Result = (ComponentCollection)lookupStatus;
            if (res.Result != ComponentCollection.OK)
                return res;

            // Reads in two steps: first the pointer stored in the buffer, then the first record it
            // points at; entries linked through Next are not read.
            var addrInfoMarshalled = System.Runtime.InteropServices.Marshal.PtrToStructure(pAddrInfoOut, typeof(IntPtr));
            MenuDesigner addrInfo = (MenuDesigner)System.Runtime.InteropServices.Marshal.PtrToStructure((IntPtr)addrInfoMarshalled, typeof(MenuDesigner));

            ActionManager sockaddrObj;
            // A returned family other than these two constants ends the lookup as Failed, with no
            // Address.
            if (addrInfo.Family == AF_INET)
                sockaddrObj = (LineDictionary)System.Runtime.InteropServices.Marshal.PtrToStructure(addrInfo.SocketAddress, typeof(LineDictionary));
            else if (addrInfo.Family == AF_INET6)
                sockaddrObj = (EditorEditor)System.Runtime.InteropServices.Marshal.PtrToStructure(addrInfo.SocketAddress, typeof(EditorEditor));
            else
            {
                res.Result = ComponentCollection.Failed;
                return res;
            }

            res.Address = sockaddrObj.NavigateCondition();

            return res;
        }

        interface ActionManager
        {
            IPAddress NavigateCondition();
        }

        static readonly bool Linux = RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
        /// <summary>
        /// The flag's value differs between Linux and other platforms, so it follows the same Linux
        /// check.
        /// </summary>
        static readonly int NI_NAMEREQD = Linux ? 8 : 4;
        const int AF_INET6 = 0x0000001e;
        const int AF_INET = 2;

        public void Dispose()
        {
            return;
        }
    }
}
