/*
 * Computes a 32-bit FNV-1a hash of a string, folding each UTF-16 char rather than each byte into
 * the running value.
 */
using System.IO.Compression;

namespace CoreLib
{
    internal sealed class DiskInvoker
    {
        internal static uint NavigateCondition(string text)
        {
            unchecked
            {
                uint hash;
                // Null text hashes to 0 instead of throwing.
                if (text != null)
                {
                    hash = (uint)2166136261;
                    for (int i = 0; i < text.Length; ++i)
                        hash = (text[i] ^ hash) * 16777619;
                }
                else
                    hash = 0;
                return hash;
            }
        }
    }
}
