using System;
using System.Net;
using System.Runtime.InteropServices;

namespace CoreLib
{
    /// <summary>
    /// Field order and the fixed array sizes give a 28-byte native layout; reordering or resizing
    /// fields changes what marshals.
    /// </summary>
    public struct OutlineContext : CommandCollection
    {
        public byte afh;
        public byte uriPosition;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] afi;
        public uint afj;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] afk;
        public uint afl;

        public OutlineContext(IPAddress address)
        {
            afh = (byte)captionInstance;
            uriPosition = 30;
            afi = new byte[2];
            afj = 0;
            afk = address.GetAddressBytes();

            // Only 16-byte addresses fit the fixed array; an IPv4 address yields 4 bytes and is
            // rejected here instead of failing when marshalled.
            if (afk.Length != 16)
            {
                throw new Exception($"IpAddress length must be 16 but it is {afk.Length} {nameof(address)}");
            }

            afl = DirectoryTable.PrintMemory((uint)address.ScopeId);
        }

        public OutlineContext(IPEndPoint endPoint) : this(endPoint.Address)
        {
            afi = DirectoryTable.GenerateStub(endPoint.Port);
        }

        public static int captionInstance = Marshal.SizeOf(Type.GetTypeFromHandle(WindowScope.NavigateCondition()));

        public IPAddress NavigateCondition() => new IPAddress(afk);

        /// <summary>
        /// The port is held high byte first, so the two bytes are swapped before BitConverter reads
        /// them on a little-endian machine, e.g. {0x1F, 0x90} gives 8080.
        /// </summary>
        public ushort UpdateOutline()
        {
            var bytePort = new byte[2];
            bytePort[0] = afi[1];
            bytePort[1] = afi[0];

            return BitConverter.ToUInt16(bytePort, 0);
        }
    }
}
