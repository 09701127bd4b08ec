// Replaces MacAddressVendorLookup.MacVendorBinaryReader: reads the vendor table (text, "prefix[/bits]<tab>organization" a line).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace MacAddressVendorLookup
{
    public class MacVendorBinaryReader
    {
        private readonly List<Entry> entries = new List<Entry>();

        internal IList<Entry> Entries { get { return entries; } }

        /// <summary>
        /// Reads every entry of the table; blank lines and lines starting with '#' are skipped, and
        /// a line that is not an entry throws FormatException.
        /// </summary>
        public async Task Init(Stream stream)
        {
            using (var reader = new StreamReader(stream))
            {
                string line;
                while ((line = await reader.ReadLineAsync()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0 || line[0] == '#')
                    {
                        continue;
                    }
                    int tab = line.IndexOf('\t');
                    if (tab < 0)
                    {
                        throw new FormatException("Vendor table line without organization: " + line);
                    }
                    entries.Add(ParseEntry(line.Substring(0, tab).Trim(), line.Substring(tab + 1).Trim()));
                }
            }
        }

        private static Entry ParseEntry(string prefixText, string organization)
        {
            int bits = 24;
            int slash = prefixText.IndexOf('/');
            if (slash >= 0)
            {
                bits = int.Parse(prefixText.Substring(slash + 1), CultureInfo.InvariantCulture);
                prefixText = prefixText.Substring(0, slash);
            }
            string[] parts = prefixText.Split(':', '-');
            if (parts.Length > 6 || bits < 1 || bits > 48 || parts.Length * 8 < bits)
            {
                throw new FormatException("Bad vendor prefix: " + prefixText);
            }
            ulong prefix = 0;
            for (int i = 0; i < 6; i++)
            {
                byte value = i < parts.Length ? byte.Parse(parts[i], NumberStyles.HexNumber, CultureInfo.InvariantCulture) : (byte)0;
                prefix = (prefix << 8) | value;
            }
            return new Entry(prefix & Entry.MaskOf(bits), bits, new MacVendorInfo(organization));
        }

        internal class Entry
        {
            public Entry(ulong prefix, int bits, MacVendorInfo info)
            {
                Prefix = prefix;
                Bits = bits;
                Info = info;
            }

            public ulong Prefix { get; private set; }
            public int Bits { get; private set; }
            public MacVendorInfo Info { get; private set; }

            /// <summary>
            /// The mask keeping the first bits of a 48-bit hardware address.
            /// </summary>
            public static ulong MaskOf(int bits)
            {
                return ((1UL << bits) - 1) << (48 - bits);
            }
        }
    }
}
