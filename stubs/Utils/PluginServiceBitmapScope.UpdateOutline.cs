// Replaces Utils.PluginServiceBitmapScope.UpdateOutline (file name helpers): a text made safe as a file name, each invalid character replaced; only this member.
using System.IO;
using System.Linq;

namespace Utils
{
    public partial class PluginServiceBitmapScope
    {
        public static string UpdateOutline(string name, char replacement)
        {
            char[] invalid = Path.GetInvalidFileNameChars().Union(new[] { '<', '>', ':', '"', '/', '\\', '|', '?', '*' }).ToArray();
            return new string(name.Select(c => invalid.Contains(c) ? replacement : c).ToArray());
        }
    }
}
