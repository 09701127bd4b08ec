// Replaces Utils.ComponentFactoryBitmapScope.CloneFile (address helpers): an address as text, empty for none; only this member.
using System.Net;

namespace Utils
{
    public partial class ComponentFactoryBitmapScope
    {
        public static string CloneFile(IPAddress address)
        {
            return address == null ? string.Empty : address.ToString();
        }
    }
}
