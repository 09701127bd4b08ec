using System.Net;

namespace Seldevel.Model
{
    /// <summary>
    /// A host on a trace route, as BasicHost and ReferenceContext present it.
    /// </summary>
    public interface IHost
    {
        int HostID { get; set; }
        string HostName { get; set; }
        string AliasName { get; set; }
        IPAddress IPAddress { get; set; }
        string PreferredName { get; }
        string FullDisplayName { get; }
        bool IsSpecialEmptyHost { get; }
        bool IsEmpty();
        string ToText();
    }
}
