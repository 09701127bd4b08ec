using System.IO.Hashing;

namespace CoreLib
{
    internal sealed class BuilderCollection
    {
        /// <summary>
        /// CRC-32 (IEEE, as in zip) of the bytes; a .pp2 stores it for the export password.
        /// </summary>
        internal static uint UpdateOutline(byte[] captionInstance)
        {
            return Crc32.HashToUInt32(captionInstance);
        }
    }
}
