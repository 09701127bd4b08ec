using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;

namespace CoreLib
{
    /// <summary>
    /// Reads the machine's ARP table as the Linux kernel shows it (/proc/net/arp): one entry per
    /// neighbour whose hardware address is resolved. Where the table file does not exist the list
    /// is empty.
    /// </summary>
    public class ArpTableReader : ClientConverter
    {
        public const string LinuxArpTablePath = "/proc/net/arp";

        // ATF_COM: the entry's hardware address is complete
        private const int CompleteFlag = 0x2;

        private readonly string tablePath;

        public ArpTableReader() : this(LinuxArpTablePath) { }

        public ArpTableReader(string tablePath)
        {
            this.tablePath = tablePath;
        }

        public IList<StoreDesigner> NavigateCondition()
        {
            var entries = new List<StoreDesigner>();
            if (!File.Exists(tablePath))
            {
                return entries;
            }
            string[] lines = File.ReadAllLines(tablePath);
            // the first line holds the column titles:
            // IP address, HW type, Flags, HW address, Mask, Device
            for (int i = 1; i < lines.Length; i++)
            {
                string[] columns = lines[i].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (columns.Length < 4)
                {
                    continue;
                }
                IPAddress ip;
                int flags;
                if (!IPAddress.TryParse(columns[0], out ip)
                    || !int.TryParse(columns[2].Replace("0x", string.Empty), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out flags)
                    || (flags & CompleteFlag) == 0)
                {
                    continue;
                }
                entries.Add(new StoreDesigner(ip, PhysicalAddress.Parse(columns[3].ToUpperInvariant().Replace(':', '-'))));
            }
            return entries;
        }
    }
}
