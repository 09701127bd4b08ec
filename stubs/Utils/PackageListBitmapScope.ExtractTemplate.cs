// Replaces Utils.PackageListBitmapScope.ExtractTemplate (string helpers): a stable Guid derived from a string; only this member.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Utils
{
    public static partial class PackageListBitmapScope
    {
        /// <summary>
        /// The same text always gives the same Guid (MD5 of its UTF-8 bytes); null counts as empty.
        /// </summary>
        public static Guid ExtractTemplate(string text)
        {
            return new Guid(MD5.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty)));
        }
    }
}
