using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace CoreLib
{
    /// <summary>
    /// The Unix sockaddr_in handed to libc. Its first two bytes differ by platform: Linux has a
    /// 16-bit sin_family (AF_INET, 0), BSD/macOS a length byte and then the family byte.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BookmarkEventArgs : CommandCollection
    {
        public byte Length;
        public byte Family;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] Port;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] Address;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] Zero;

        public BookmarkEventArgs(IPAddress address)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                Length = (byte)AddressFamily.InterNetwork;
                Family = 0;
            }
            else
            {
                Length = (byte)captionInstance;
                Family = (byte)AddressFamily.InterNetwork;
            }
            Port = new byte[2];
            Address = address.GetAddressBytes();
            if (Address.Length != 4)
                throw new Exception($"IpAddress length must be 4 but it is {Address.Length} {nameof(address)}");
            Zero = new byte[8];
        }

        public BookmarkEventArgs(IPEndPoint endPoint) : this(endPoint.Address)
        {
            Port = DirectoryTable.GenerateStub(endPoint.Port);
        }

        public static int captionInstance = Marshal.SizeOf(typeof(BookmarkEventArgs));

        public IPAddress NavigateCondition() => new IPAddress(Address);

        public ushort UpdateOutline()
        {
            var bytePort = new byte[2];
            bytePort[0] = Port[1];
            bytePort[1] = Port[0];

            return BitConverter.ToUInt16(bytePort, 0);
        }
    }
}
