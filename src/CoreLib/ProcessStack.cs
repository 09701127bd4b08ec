using System;
using System.Runtime.InteropServices;

namespace CoreLib
{
    /// <summary>
    /// The msghdr of sendmsg/recvmsg in the Linux 64-bit layout (size_t lengths); Windows WSAMSG
    /// has the same order of pointer and length fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ProcessStack
    {
        public IntPtr Name;
        public int NameLength;
        public IntPtr IoVectors;
        public IntPtr IoVectorCount;
        public IntPtr Control;
        public IntPtr ControlLength;
        public int Flags;
    }
}
