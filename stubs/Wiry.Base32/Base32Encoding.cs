// Replaces Wiry.Base32.Base32Encoding: the z-base-32 text encoding (only GetString, the member callers use).
using System.Text;

namespace Wiry.Base32
{
    public class Base32Encoding
    {
        private readonly string alphabet;

        private Base32Encoding(string alphabet)
        {
            this.alphabet = alphabet;
        }

        public static Base32Encoding ZBase32 { get; } = new Base32Encoding("ybndrfg8ejkmcpqxot1uwisza345h769");

        /// <summary>
        /// Five bits a character, most significant first; the last character is padded with zero bits, no '=' padding.
        /// </summary>
        public string GetString(byte[] data)
        {
            StringBuilder text = new StringBuilder((data.Length * 8 + 4) / 5);
            int buffer = 0;
            int bits = 0;
            foreach (byte b in data)
            {
                buffer = (buffer << 8) | b;
                bits += 8;
                while (bits >= 5)
                {
                    bits -= 5;
                    text.Append(alphabet[(buffer >> bits) & 31]);
                }
            }
            if (bits > 0)
            {
                text.Append(alphabet[(buffer << (5 - bits)) & 31]);
            }
            return text.ToString();
        }
    }
}
