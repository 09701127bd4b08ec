// Replaces Utils.ComponentFactoryBitmapScope.NavigateCondition (address helpers): whether an address is unset (null, None or Any); only this member.
using System.Net;

namespace Utils
{
    public partial class ComponentFactoryBitmapScope
    {
        public static bool NavigateCondition(IPAddress address)
        {
            return !UpdateOutline(address);
        }
    }
}
