using System;
using System.Runtime.InteropServices;
using System.Net;
using System.Net.Sockets;

namespace CoreLib
{
    /// <summary>
    /// Marshals P/Invoke platform invocations for Windows and Unix
    /// </summary>
    public static class DirectoryTable
    {
        /// <summary>
        /// Windows entry points are bound from ws2_32 and Unix ones from libc, so each wrapper
        /// below must call the import of the same platform.
        /// </summary>
        private const string WindowsLibrary = "ws2_32";
        private const string UnixLibrary = "libc";
#region MarshaledInvokes
        #region DllImport
        /// <summary>
        /// Every import sets SetLastError so ThrowOnError can read the native error code with
        /// Marshal.GetLastWin32Error right after a failed call.
        /// </summary>
        [DllImport(WindowsLibrary, SetLastError = true, EntryPoint = "socket")]
        public static extern IntPtr NavigateCondition(AddressFamily family, SocketType type, ProtocolType protocol);

        [System.Runtime.InteropServices.DllImport(WindowsLibrary, SetLastError = true, EntryPoint = "socket")]
        public static extern IntPtr NavigateCondition(int family, int type, int protocol);

        [DllImport(WindowsLibrary, SetLastError = true, EntryPoint = "setsockopt")]
        public static extern int UpdateOutline(
            IntPtr socket, SocketOptionLevel level, SocketOptionName name,
            ref int value, int length
        );

        [DllImport(WindowsLibrary, SetLastError = true, EntryPoint = "setsockopt")]
        public static extern int UpdateOutline(
            IntPtr socket, SocketOptionLevel level, int name,
            ref int value, int length
        );

        [DllImport(WindowsLibrary, SetLastError = true, EntryPoint = "setsockopt")]
        public static extern int UpdateOutline(
            IntPtr socket, int level, int name,
            ref int value, int length
        );

        [DllImport(WindowsLibrary, SetLastError = true, EntryPoint = "closesocket")]
        public static extern int AllocateSolution(IntPtr socket);

        [DllImport(WindowsLibrary, SetLastError = true, EntryPoint = "send")]
        public static extern int RegisterPackage(IntPtr socket, byte[] buffer, int length, int flags);

        [DllImport(WindowsLibrary, SetLastError = true, EntryPoint = "sendto")]
        public static extern int ExtractTemplate(
          IntPtr socket,   // socket handle
          byte[] buffer,    // data buffer
          int length,       // size of buffer
          int flags,       // flags
          ref DatabaseService address,
          int addressLength
        );

        [DllImport(WindowsLibrary, SetLastError = true, EntryPoint = "sendto")]
        public static extern int ExtractTemplate(
          IntPtr socket,   // socket handle
          byte[] buffer,    // data buffer
          int length,       // size of buffer
          int flags,       // flags
          ref MethodSet address,
          int addressLength
        );

        [DllImport(WindowsLibrary, SetLastError = true, EntryPoint = "recvfrom")]
        public static extern int CloneFile(IntPtr socket, byte[] buffer, int length, int flags, ref MethodSet address, ref int addressLength);

        [DllImport(WindowsLibrary, SetLastError = true, EntryPoint = "recvfrom")]
        public static extern int CloneFile(IntPtr socket, byte[] buffer, int length, int flags, ref DatabaseService address, ref int addressLength);

        [DllImport(WindowsLibrary, SetLastError = true, EntryPoint = "recvmsg")]
        public static extern int PrintAddin(IntPtr socket, ref ProcessStack message, int flags);

        [DllImport(WindowsLibrary, SetLastError = true, EntryPoint = "bind")]
        public static extern int RegisterTextFile(IntPtr socket, ref DatabaseService address, ref int addressLength);

        [DllImport(WindowsLibrary, SetLastError = true, EntryPoint = "bind")]
        public static extern int RegisterTextFile(IntPtr socket, ref DatabaseService address, int addressLength);

        [DllImport(WindowsLibrary, SetLastError = true, EntryPoint = "bind")]
        public static extern int RegisterTextFile(IntPtr socket, ref MethodSet address, ref int addressLength);

        [DllImport(WindowsLibrary, SetLastError = true, EntryPoint = "bind")]
        public static extern int RegisterTextFile(IntPtr socket, ref MethodSet address, int addressLength);

        [DllImport(WindowsLibrary, SetLastError = true, EntryPoint = "getsockname")]
        public static extern int CleanComponent(IntPtr socket, ref DatabaseService address, ref int addressLength);

        [DllImport(WindowsLibrary, SetLastError = true, EntryPoint = "getsockname")]
        public static extern int CleanComponent(IntPtr socket, ref MethodSet address, ref int addressLength);

        [DllImport(WindowsLibrary, SetLastError = true, EntryPoint = "connect")]
        public static extern int CloseDialog(IntPtr socket, ref DatabaseService address, int addressLength);

        [DllImport(WindowsLibrary, SetLastError = true, EntryPoint = "connect")]
        public static extern int CloseDialog(IntPtr socket, ref MethodSet address, int addressLength);

        [DllImport(UnixLibrary, SetLastError = true, EntryPoint = "socket")]
        public static extern IntPtr EnableDirectory(AddressFamily family, SocketType type, ProtocolType protocol);

        [DllImport(UnixLibrary, SetLastError = true, EntryPoint = "socket")]
        public static extern IntPtr EnableDirectory(int family, int type, int protocol);

        [DllImport(UnixLibrary, SetLastError = true, EntryPoint = "setsockopt")]
        public static extern int IncreaseTextFile(
            IntPtr socket, SocketOptionLevel level, SocketOptionName name,
            ref int value, int length
        );

        [DllImport(UnixLibrary, SetLastError = true, EntryPoint = "setsockopt")]
        public static extern int IncreaseTextFile(
            IntPtr socket, SocketOptionLevel level, int name,
            ref int value, int length
        );

        [DllImport(UnixLibrary, SetLastError = true, EntryPoint = "setsockopt")]
        public static extern int IncreaseTextFile(
            IntPtr socket, int level, int name,
            ref int value, int length
        );

        [DllImport(UnixLibrary, SetLastError = true, EntryPoint = "close")]
        public static extern int InsertToolbar(IntPtr socket);

        [DllImport(UnixLibrary, SetLastError = true, EntryPoint = "send")]
        public static extern int BatchBuildServer(IntPtr socket, byte[] buffer, int length, int flags);

        [DllImport(UnixLibrary, SetLastError = true, EntryPoint = "sendto")]
        public static extern int ToggleStore(
          IntPtr socket,   // socket handle
          byte[] buffer,    // data buffer
          int length,       // size of buffer
          int flags,       // flags
          ref BookmarkEventArgs address,
          int addressLength
        );

        [DllImport(UnixLibrary, SetLastError = true, EntryPoint = "sendto")]
        public static extern int ToggleStore(
          IntPtr socket,   // socket handle
          byte[] buffer,    // data buffer
          int length,       // size of buffer
          int flags,       // flags
          ref OutlineContext address,
          int addressLength
        );

        [DllImport(UnixLibrary, SetLastError = true, EntryPoint = "recvfrom")]
        public static extern int SelectGroup(IntPtr socket, byte[] buffer, int length, int flags, ref OutlineContext address, ref int addressLength);

        [DllImport(UnixLibrary, SetLastError = true, EntryPoint = "recvfrom")]
        public static extern int SelectGroup(IntPtr socket, byte[] buffer, int length, int flags, ref BookmarkEventArgs address, ref int addressLength);

        [DllImport(UnixLibrary, SetLastError = true, EntryPoint = "recvmsg")]
        public static extern int Join(IntPtr socket, ref ProcessStack message, int flags);

        [DllImport(UnixLibrary, SetLastError = true, EntryPoint = "bind")]
        public static extern int HideSymbol(IntPtr socket, ref BookmarkEventArgs address, ref int addressLength);

        [DllImport(UnixLibrary, SetLastError = true, EntryPoint = "bind")]
        public static extern int HideSymbol(IntPtr socket, ref BookmarkEventArgs address, int addressLength);

        [DllImport(UnixLibrary, SetLastError = true, EntryPoint = "bind")]
        public static extern int HideSymbol(IntPtr socket, ref OutlineContext address, ref int addressLength);

        [DllImport(UnixLibrary, SetLastError = true, EntryPoint = "bind")]
        public static extern int HideSymbol(IntPtr socket, ref OutlineContext address, int addressLength);

        [DllImport(UnixLibrary, SetLastError = true, EntryPoint = "getsockname")]
        public static extern int UnregisterDrive(IntPtr socket, ref BookmarkEventArgs address, ref int addressLength);

        [DllImport(UnixLibrary, SetLastError = true, EntryPoint = "getsockname")]
        public static extern int UnregisterDrive(IntPtr socket, ref OutlineContext address, ref int addressLength);

        [DllImport(UnixLibrary, SetLastError = true, EntryPoint = "connect")]
        public static extern int FindNode(IntPtr socket, ref BookmarkEventArgs address, int addressLength);

        [DllImport(UnixLibrary, SetLastError = true, EntryPoint = "connect")]
        public static extern int FindNode(IntPtr socket, ref OutlineContext address, int addressLength);

        [DllImport(UnixLibrary, SetLastError = true, EntryPoint = "strerror")]
        public static extern IntPtr IncreaseReference(int errorCode);
        #endregion
#endregion
        #region Utilities
        static readonly bool isWindows = PackageLoader.NavigateCondition;
        static readonly bool isUnix = PackageLoader.RegisterPackage;
        #region ProtocolFamily
        /// <summary>
        /// On Unix the native socket call gets family value 30 instead of the managed
        /// InterNetworkV6 number, because the managed enum value is not what that call expects
        /// there.
        /// </summary>
        static readonly AddressFamily inet6Family = isUnix ? (AddressFamily) 30 : AddressFamily.InterNetworkV6;
        #endregion
        #region SocketType
        static readonly SocketType icmpSocketType = isUnix ? SocketType.Dgram : SocketType.Raw;
        #endregion
        /// <summary>
        /// Each wrapper calls the Windows import only when isWindows is set; any other platform
        /// goes to the libc import.
        /// </summary>
        public static IntPtr ClearSymbol(AddressFamily family, SocketType type, ProtocolType protocol)
        => isWindows ? NavigateCondition(family, type, protocol) : EnableDirectory(family, type, protocol);

        public static IntPtr ClearSymbol(int family, int type, int protocol)
        => isWindows ? NavigateCondition(family, type, protocol) : EnableDirectory(family, type, protocol);

        public static int DeleteActivity(IntPtr socket, SocketOptionLevel level, SocketOptionName name, ref int value, int length)
        => isWindows ? UpdateOutline(socket, level, name, ref value, length) : IncreaseTextFile(socket, level, name, ref value, length);

        public static int DeleteActivity(IntPtr socket, SocketOptionLevel level, int name, ref int value, int length)
        => isWindows ? UpdateOutline(socket, level, name, ref value, length) : IncreaseTextFile(socket, level, name, ref value, length);

        public static int DeleteActivity(IntPtr socket, int level, int name, ref int value, int length)
        => isWindows ? UpdateOutline(socket, level, name, ref value, length) : IncreaseTextFile(socket, level, name, ref value, length);

        public static int QuoteActivator(IntPtr socket)
        => isWindows ? AllocateSolution(socket) : InsertToolbar(socket);

        public static int HideDatabase(IntPtr socket, byte[] buffer, int length, int flags)
        => isWindows ? RegisterPackage(socket, buffer, length, flags) : BatchBuildServer(socket, buffer, length, flags);

        public static int DisposeToolbar(IntPtr socket, ref ProcessStack message, int flags)
        => isWindows ? PrintAddin(socket, ref message, flags) : Join(socket, ref message, flags);

        /// <summary>
        /// The cast to int and back keeps all 32 bits, so only the byte order changes; on a
        /// little-endian host 0x00000001 becomes 0x01000000.
        /// </summary>
        public static uint PrintMemory(uint value)
        => (uint) IPAddress.HostToNetworkOrder((int) value);

        /// <summary>
        /// Only the low 16 bits are kept, so 65616 (0x10050) gives the same result as 80 (0x0050).
        /// </summary>
        public static byte[] GenerateStub(int value)
        {
            var bytes = BitConverter.GetBytes((ushort) value);
            // The two bytes are swapped into a new two-byte array; on a little-endian host this
            // gives network order, so 80 becomes {0x00, 0x50}.
            var result = MenuEditor.NavigateCondition(2);
            result[0] = bytes[1];
            result[1] = bytes[0];
            return result;
        }

        /// <summary>
        /// Only a negative result counts as failure; zero and positive results pass silently.
        /// </summary>
        static void ThrowOnError(int result, [System.Runtime.CompilerServices.CallerMemberName] string caller = "")
        {
            if (result < 0)
            {
                // The error code must be read before any other native call, or a later call may
                // overwrite it.
                int errorCode = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                IntPtr messagePointer = IncreaseReference(errorCode);
                // A zero pointer from strerror falls back to a fixed message, so the format call
                // never gets a null message.
                var message = ProjectList.NavigateCondition(messagePointer, IntPtr.Zero)
                    ? StubToken.NavigateCondition(56865)
                    : System.Runtime.InteropServices.Marshal.PtrToStringAuto(messagePointer);
                throw new System.Exception(String.Format(StubToken.NavigateCondition(56898), caller, errorCode, message));
            }
        }

        /// <summary>
        /// Receives one datagram into buffer and reports the sender's address and port; the return
        /// value is the native recvfrom result and is not checked here, so a negative value means
        /// failure.
        /// </summary>
        public static int CloseStream(IntPtr socket, AddressFamily family, byte[] buffer, out IPAddress address, out ushort port)
        {
            int received;
            CommandCollection source;
            // Only InterNetwork selects the IPv4 address structure; every other family, not only
            // InterNetworkV6, is read as IPv6.
            if (family == AddressFamily.InterNetwork)
            {
                if (isUnix)
                {
                    var unixAddress = default(BookmarkEventArgs);
                    CommandAttribute.NavigateCondition(ref unixAddress);
                    // The address length is passed by ref from a static field, so recvfrom can
                    // write the received length back into that shared field.
                    received = SelectGroup(socket, buffer, PageConverter.NavigateCondition(buffer), 0, ref unixAddress, ref BookmarkEventArgs.captionInstance);
                    source = unixAddress;
                }
                else if (isWindows)
                {
                    var windowsAddress = default(DatabaseService);
                    DeviceSettings.NavigateCondition(ref windowsAddress);
                    received = CloneFile(socket, buffer, PageConverter.NavigateCondition(buffer), 0, ref windowsAddress, ref BookmarkEventArgs.captionInstance);
                    source = windowsAddress;
                }
                else
                {
                    throw new NotImplementedException();
                }
            }
            else
            {
                if (isUnix)
                {
                    var unixAddress = default(OutlineContext);
                    NodeResolver.NavigateCondition(ref unixAddress);
                    received = SelectGroup(socket, buffer, PageConverter.NavigateCondition(buffer), 0, ref unixAddress, ref OutlineContext.captionInstance);
                    source = unixAddress;
                }
                else if (isWindows)
                {
                    var windowsAddress = default(MethodSet);
                    TemplateEventArgs.NavigateCondition(ref windowsAddress);
                    received = CloneFile(socket, buffer, PageConverter.NavigateCondition(buffer), 0, ref windowsAddress, ref OutlineContext.captionInstance);
                    source = windowsAddress;
                }
                else
                {
                    throw new NotImplementedException();
                }
            }
            // Port and address are read from the filled structure even when the receive failed, so
            // the caller must check the return value before using them.
            port = source.UpdateOutline();
            address = source.NavigateCondition();
            return received;
        }

        /// <summary>
        /// An explicit family overrides the address's own family, for example when an IPv4 address
        /// must be sent through an IPv6 structure; families other than IPv4 and IPv6 throw
        /// NotSupportedException.
        /// </summary>
        public static int EnablePage(IntPtr socket, byte[] buffer, IPAddress address, AddressFamily? family = null)
        {
            AddressFamily addressFamily = family ?? address.AddressFamily;
            if (addressFamily == AddressFamily.InterNetwork)
            {
                if (isUnix)
                {
                    var target = new BookmarkEventArgs(address);
                    // The result is the native sendto return: the byte count sent, or a negative
                    // value on failure.
                    return ToggleStore(socket, buffer, PageConverter.NavigateCondition(buffer), 0, ref target, BookmarkEventArgs.captionInstance);
                }
                else if (isWindows)
                {
                    var target = new DatabaseService(address);
                    return ExtractTemplate(socket, buffer, PageConverter.NavigateCondition(buffer), 0, ref target, DatabaseService.captionInstance);
                }
                throw new NotImplementedException();
            }
            else if (addressFamily == AddressFamily.InterNetworkV6)
            {
                if (isUnix)
                {
                    var target = new OutlineContext(address);
                    return ToggleStore(socket, buffer, PageConverter.NavigateCondition(buffer), 0, ref target, OutlineContext.captionInstance);
                }
                else if (isWindows)
                {
                    var target = new MethodSet(address);
                    return ExtractTemplate(socket, buffer, PageConverter.NavigateCondition(buffer), 0, ref target, MethodSet.captionInstance);
                }
                throw new NotImplementedException();
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// Opens an ICMP socket for IPv4 and returns the raw handle without checking it, so the
        /// caller must test it for failure and close it with QuoteActivator.
        /// </summary>
        public static IntPtr SearchPane(SocketType type = SocketType.Raw)
        {
            IntPtr handle;
            if (isUnix)
            {
                handle = EnableDirectory(AddressFamily.InterNetwork, type, ProtocolType.Icmp);
                // On Unix a raw socket can fail without extra privileges, so a failed Raw request
                // (-1) is retried once as Dgram; the retry cannot recurse again because only Raw
                // retries.
                if (type == SocketType.Raw && handle.ToInt64() == -1)
                {
                    return SearchPane(SocketType.Dgram);
                }
            }
            else if (isWindows)
            {
                // On Windows there is no Dgram fallback; a failed call returns its handle
                // unchanged.
                handle = NavigateCondition(AddressFamily.InterNetwork, type, ProtocolType.Icmp);
            }
            else
            {
                throw new NotImplementedException();
            }
            return handle;
        }

        /// <summary>
        /// Same as SearchPane but for ICMPv6, using the platform-specific inet6Family value.
        /// </summary>
        public static IntPtr ShowStore(SocketType type = SocketType.Raw)
        {
            IntPtr handle;
            if (isUnix)
            {
                handle = EnableDirectory(inet6Family, type, ProtocolType.IcmpV6);
                // The same one-step Raw to Dgram fallback as for IPv4 applies here.
                if (type == SocketType.Raw && handle.ToInt64() == -1)
                {
                    return ShowStore(SocketType.Dgram);
                }
            }
            else if (isWindows)
            {
                handle = NavigateCondition(inet6Family, type, ProtocolType.IcmpV6);
            }
            else
            {
                throw new NotImplementedException();
            }
            return handle;
        }

        /// <summary>
        /// Listed members return 20 or 48; any unlisted value also returns 48.
        /// </summary>
        public static short Check(QueueSerializer.FileConverter value)
        {
            switch (value)
            {
                case QueueSerializer.FileConverter.captionInstance:
                case QueueSerializer.FileConverter.uriPosition:
                case QueueSerializer.FileConverter.variableHeader:
                case QueueSerializer.FileConverter.childUserData:
                case QueueSerializer.FileConverter.firstName:
                case QueueSerializer.FileConverter.syncObjectList:
                    return 20;
                case QueueSerializer.FileConverter.currentPath:
                case QueueSerializer.FileConverter.parentColor:
                case QueueSerializer.FileConverter.activeNames:
                case QueueSerializer.FileConverter.parentSyncObject:
                case QueueSerializer.FileConverter.propStoreList:
                case QueueSerializer.FileConverter.currentSyncObject:
                    return 48;
                default:
                    return 48;
            }
        }

        /// <summary>
        /// Echo request and reply (firstName, syncObjectList) return 0; every other value, listed or
        /// not, returns 0x30.
        /// </summary>
        public static short QuoteTemplate(QueueSerializer.ActionLoader type)
        => type is QueueSerializer.ActionLoader.captionInstance or QueueSerializer.ActionLoader.uriPosition or QueueSerializer.ActionLoader.variableHeader or QueueSerializer.ActionLoader.childUserData or QueueSerializer.ActionLoader.currentPath or QueueSerializer.ActionLoader.parentColor
        ? (short) 0x30 : type is QueueSerializer.ActionLoader.firstName or QueueSerializer.ActionLoader.syncObjectList ? (short) 0 : (short) 0x30;
    #endregion
    }
}
