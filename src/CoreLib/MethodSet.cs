using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace CoreLib
{
    /// <summary>
    /// Same 28-byte layout as the IPv6 structure: family, port, a zero uint, 16 address bytes, then
    /// the scope value.
    /// </summary>
    public struct MethodSet : CommandCollection
    {
        public short afo;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] afp;
        public uint afq;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] uriPosition;
        public uint afr;

        public MethodSet(IPAddress address)
        {
            afo = (short)AddressFamily.InterNetwork;
            afp = new byte[2];
            afq = 0;
            uriPosition = address.GetAddressBytes();

            // A 4-byte IPv4 address would not fill the 16-byte array, so anything but 16 bytes
            // throws.
            if (uriPosition.Length != 16)
            {
                throw new Exception($"IpAddress length must be 16 but it is {uriPosition.Length} {nameof(address)}");
            }

            afr = DirectoryTable.PrintMemory((uint)address.ScopeId);
        }

        public MethodSet(IPEndPoint endPoint) : this(endPoint.Address)
        {
            afp = DirectoryTable.GenerateStub(endPoint.Port);
        }

        public static int captionInstance = Marshal.SizeOf(Type.GetTypeFromHandle(PackageType.NavigateCondition()));

        public IPAddress NavigateCondition() => new IPAddress(uriPosition);

        /// <summary>
        /// The port bytes are stored high byte first; swapping them lets BitConverter return the
        /// host-order value, e.g. {0x01, 0xBB} gives 443.
        /// </summary>
        public ushort UpdateOutline()
        {
            var bytePort = new byte[2];
            bytePort[0] = afp[1];
            bytePort[1] = afp[0];

            return BitConverter.ToUInt16(bytePort, 0);
        }
    }
}
