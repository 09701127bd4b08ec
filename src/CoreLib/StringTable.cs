/*
 * Loads a manifest resource once, in the static constructor, and passes it through
 * ToolbarQueue.RegisterPackage to get a byte array. GetString then reads length-prefixed UTF-16
 * strings from that array by offset.
 */
using System;
using MetaUI;
using System.Numerics;
using System.Linq;
using System.Text;

namespace CoreLib
{
	internal class StringTable
	{
		internal static readonly byte[] Data;

		// Load the embedded string table resource into a byte[]
		static StringTable()
		{
			if (Data == null)
			{
				string resourceName = "Q29yZUxpYiQ=";
				byte[] nameBytes = Convert.FromBase64String(resourceName);
				resourceName = Encoding.UTF8.GetString(nameBytes, 0, nameBytes.Length);
                System.IO.Stream manifestResourceStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
				Data = ToolbarQueue.RegisterPackage(97L, manifestResourceStream);
			}
		}

        /// <summary>
        /// Read a string from the string table
        /// </summary>
        /// <param name="index">The offset of the string in the string table</param>
        /// <returns>The original string</returns>
        internal static System.String GetString(int index)
        {
            int length = 0;
            // The length prefix is big-endian. If the top bit is clear, one byte holds 0 to 127.
            // The pattern 10 gives 14 bits over two bytes, for example 0x81 0x02 gives (0x01 << 8)
            // | 0x02 = 258. The pattern 11 gives 30 bits over four bytes.
            if ((Data[index] & 0x80) == 0)
            {
                length = Data[index];
                index++;
            }
            else if ((Data[index] & 0x40) == 0)
            {
                length = (Data[index] & ~0x80) << 8;
                length |= Data[index + 1];
                index += 2;
            }
            else
            {
                length = (Data[index] & ~0xC0) << 24;
                length |= Data[index + 1] << 16;
                length |= Data[index + 2] << 8;
                length |= Data[index + 3];
                index += 4;
            }

            // A zero length returns the empty string without decoding.
            if (length < 1)
                return System.String.Empty;

            // The length counts bytes, not characters, because it goes straight to
            // Encoding.Unicode. Interning makes repeated reads of one offset share an instance.
            String str = String.Intern(Encoding.Unicode.GetString(Data, index, length));
            return str;
        }

	}
}
