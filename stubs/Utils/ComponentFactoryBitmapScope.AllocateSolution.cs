// Replaces Utils.ComponentFactoryBitmapScope.AllocateSolution (address helpers): an address as a number; only this member.
using System.Net;
using System.Numerics;

namespace Utils
{
    public partial class ComponentFactoryBitmapScope
    {
        /// <summary>
        /// Reads the address bytes as one unsigned big-endian number, so addresses sort in
        /// numeric order.
        /// </summary>
        public static BigInteger AllocateSolution(IPAddress address)
        {
            return new BigInteger(address.GetAddressBytes(), true, true);
        }
    }
}
