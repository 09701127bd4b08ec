// Replaces Utils.StubTreeBitmapScope.UpdateOutline (size helpers): the size of a folder tree as text; only this member.
using System.IO;
using System.Linq;

namespace Utils
{
    public partial class StubTreeBitmapScope
    {
        /// <summary>
        /// Adds up every file below the folder, sub-folders included, and formats the total as
        /// NavigateCondition does.
        /// </summary>
        public static string UpdateOutline(DirectoryInfo directory, int decimals, string suffix)
        {
            long total = directory.EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
            return NavigateCondition(total, decimals, suffix);
        }
    }
}
