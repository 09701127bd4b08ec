// Replaces Utils.ComponentFactoryBitmapScope.ExtractTemplate (address helpers): whether two addresses are the same; only this member.
using System.Net;

namespace Utils
{
    public partial class ComponentFactoryBitmapScope
    {
        public static bool ExtractTemplate(IPAddress first, IPAddress second)
        {
            return first == null ? second == null : first.Equals(second);
        }
    }
}
