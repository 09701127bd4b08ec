using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Seldevel.Common
{
    /// <summary>
    /// Makes user-templated text safe to use as a file name or a file path.
    /// </summary>
    public static class PathSanitizer
    {
        /// <summary>
        /// Replaces every character that may not stand in a file name with replacement (removes it
        /// when replacement is null). With isPath, directory separators and a leading root are
        /// kept and each part between them is cleaned; otherwise the whole text is one file name.
        /// </summary>
        public static string Sanitize(string path, string replacement, bool isPath)
        {
            if (string.IsNullOrEmpty(path))
                return path;

            replacement = replacement ?? string.Empty;
            if (!isPath)
                return SanitizeName(path, replacement);

            var root = Path.GetPathRoot(path) ?? string.Empty;
            var rest = path.Substring(root.Length);
            var parts = rest.Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });
            return root + string.Join(Path.DirectorySeparatorChar.ToString(), parts.Select(p => SanitizeName(p, replacement)));
        }

        private static string SanitizeName(string name, string replacement)
        {
            var invalid = Path.GetInvalidFileNameChars().Concat(new[] { '/', '\\', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            var builder = new StringBuilder(name.Length);
            foreach (var c in name)
            {
                if (Array.IndexOf(invalid, c) >= 0)
                    builder.Append(replacement);
                else
                    builder.Append(c);
            }
            return builder.ToString();
        }
    }
}
