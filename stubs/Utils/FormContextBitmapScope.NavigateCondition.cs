// Replaces Utils.FormContextBitmapScope.NavigateCondition (file helpers): the whole text of a file; only this member.
using System.IO;

namespace Utils
{
    public static partial class FormContextBitmapScope
    {
        /// <summary>
        /// Reads the file as text (encoding taken from its byte order mark, UTF-8 otherwise).
        /// </summary>
        public static string NavigateCondition(string path)
        {
            return File.ReadAllText(path);
        }
    }
}
