using System.Net;
using Utils;

namespace Seldevel.Netface
{
    /// <summary>
    /// An address range ("address/prefix", "address/mask" or a single address) that the route
    /// conditions test hops against.
    /// </summary>
    public class SubnetMask
    {
        /// <summary>
        /// No mask: the conditions read a null mask as "any host", with no range to test against.
        /// </summary>
        public static readonly SubnetMask Anything = null;

        private readonly IPMask _mask;

        private SubnetMask(IPMask mask)
        {
            _mask = mask;
        }

        /// <summary>
        /// Parses the text; throws FormatException when it is not an address range.
        /// </summary>
        public static SubnetMask Create(string text)
        {
            return new SubnetMask(BuilderSiteBitmapScope.RegisterTextFile(text));
        }

        public bool Contains(IPAddress address)
        {
            return _mask.AllocateSolution(address);
        }
    }
}
