using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace CoreLib
{
    /// <summary>
    /// Layout is family, two port bytes, four address bytes and eight padding bytes, 16 bytes in
    /// all.
    /// </summary>
    public struct DatabaseService : CommandCollection
    {
        public short afm;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] afn;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] uriPosition;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] variableHeader;

        public DatabaseService(IPAddress address)
        {
            afm = (short)AddressFamily.InterNetwork;
            afn = new byte[2];
            // No length check here; the address is expected to be IPv4 so that four bytes fill the
            // fixed array.
            uriPosition = address.GetAddressBytes();
            variableHeader = new byte[8];
        }

        public DatabaseService(IPEndPoint endPoint) : this(endPoint.Address)
        {
            afn = DirectoryTable.GenerateStub(endPoint.Port);
        }

        public static int captionInstance = Marshal.SizeOf(Type.GetTypeFromHandle(NodeProvider.NavigateCondition()));

        public IPAddress NavigateCondition() => new IPAddress(uriPosition);

        /// <summary>
        /// Swaps the two stored port bytes before conversion, so {0x00, 0x50} reads back as 80.
        /// </summary>
        public ushort UpdateOutline()
        {
            var bytePort = new byte[2];
            bytePort[0] = afn[1];
            bytePort[1] = afn[0];

            return BitConverter.ToUInt16(bytePort, 0);
        }
    }
}
