// Replaces Utils.ComponentFactoryBitmapScope.UpdateOutline (address helpers): whether an address is a real one, not unset/None/Any; only this member.
using System.Net;

namespace Utils
{
    public partial class ComponentFactoryBitmapScope
    {
        public static bool UpdateOutline(IPAddress address)
        {
            return address != null
                && !address.Equals(IPAddress.None) && !address.Equals(IPAddress.Any)
                && !address.Equals(IPAddress.IPv6None) && !address.Equals(IPAddress.IPv6Any);
        }
    }
}
