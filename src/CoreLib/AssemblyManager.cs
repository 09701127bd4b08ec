using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CoreLib
{
    /// <summary>
    /// A parsed licence key. The key is base32 text (letters A-Z and digits 2-7; dashes and
    /// spaces are ignored) of an 11-byte body, optionally followed by an RSA/SHA-256 signature of
    /// that body:
    /// byte 0 format (1), byte 1 product (ImageSite), byte 2 distribution method (ToolboxLoader),
    /// bytes 3-4 maintenance date and bytes 5-6 key date as days since 2000-01-01 (0 = none, big
    /// endian), bytes 7-10 serial number.
    /// A key without a signature that verifies with DatabaseScope.Countersigned is well formed
    /// but needs a server check (AllocateSolution).
    /// </summary>
    public class AssemblyManager
    {
        public enum ImageSite
        {
            None = 0,
            uriPosition = 1,
            variableHeader = 2
        }

        public enum ToolboxLoader
        {
            None = 0,
            uriPosition = 1,
            childUserData = 2
        }

        const int BodyLength = 11;
        const byte FormatVersion = 1;
        static readonly DateTime DayZero = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        /// <summary>
        /// The key is well formed.
        /// </summary>
        public bool NavigateCondition { get; private set; }

        /// <summary>
        /// Why the key is not well formed.
        /// </summary>
        public string CloneFile { get; private set; } = string.Empty;

        /// <summary>
        /// The key cannot be trusted offline and needs a server check.
        /// </summary>
        public bool AllocateSolution { get; private set; }

        public ImageSite Product { get; private set; }
        public ToolboxLoader DistMethod { get; private set; }

        /// <summary>
        /// Maintenance good-through date of the key.
        /// </summary>
        public DateTime? ExtractTemplate { get; private set; }

        /// <summary>
        /// Date of a dated (temporary) key.
        /// </summary>
        public DateTime? RegisterPackage { get; private set; }

        public uint Serial { get; private set; }
        public string FormattedKey { get; private set; } = string.Empty;

        /// <summary>
        /// Parses a key. With requireSignature an unsigned key is refused as not well formed.
        /// </summary>
        public static AssemblyManager RegisterTextFile(string keyCode, bool requireSignature)
        {
            var key = new AssemblyManager();
            string text = new string((keyCode ?? string.Empty).ToUpperInvariant().Where(c => c != '-' && !char.IsWhiteSpace(c)).ToArray());
            key.FormattedKey = Format(text);

            byte[] data = Decode(text);
            if (data == null || data.Length < BodyLength)
            {
                key.CloneFile = "The key is not in the right format.";
                return key;
            }
            if (data[0] != FormatVersion)
            {
                key.CloneFile = "The key format is not supported.";
                return key;
            }

            key.Product = Enum.IsDefined(typeof(ImageSite), (int)data[1]) ? (ImageSite)data[1] : ImageSite.None;
            key.DistMethod = Enum.IsDefined(typeof(ToolboxLoader), (int)data[2]) ? (ToolboxLoader)data[2] : ToolboxLoader.None;
            key.ExtractTemplate = Day(data[3], data[4]);
            key.RegisterPackage = Day(data[5], data[6]);
            key.Serial = (uint)(data[7] << 24 | data[8] << 16 | data[9] << 8 | data[10]);

            byte[] body = data.Take(BodyLength).ToArray();
            byte[] signature = data.Skip(BodyLength).ToArray();
            bool signed = ConnectionTable.Verify(body, signature, DatabaseScope.Countersigned);
            if (!signed && requireSignature)
            {
                key.CloneFile = "The key could not be verified.";
                return key;
            }
            key.AllocateSolution = !signed;
            key.NavigateCondition = true;
            return key;
        }

        static DateTime? Day(byte high, byte low)
        {
            int days = high << 8 | low;
            if (days == 0)
                return null;
            return DayZero.AddDays(days);
        }

        /// <summary>
        /// Base32 decoding; null when a character is outside the alphabet.
        /// </summary>
        static byte[] Decode(string text)
        {
            var bytes = new List<byte>();
            int buffer = 0;
            int bits = 0;
            foreach (char c in text)
            {
                int value = Alphabet.IndexOf(c);
                if (value < 0)
                    return null;
                buffer = (buffer << 5) | value;
                bits += 5;
                if (bits >= 8)
                {
                    bits -= 8;
                    bytes.Add((byte)(buffer >> bits));
                    buffer &= (1 << bits) - 1;
                }
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// The key in groups of five characters.
        /// </summary>
        static string Format(string text)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                if (i > 0 && i % 5 == 0)
                    sb.Append('-');
                sb.Append(text[i]);
            }
            return sb.ToString();
        }
    }
}
