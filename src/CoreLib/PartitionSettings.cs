/*
 * Orders RegistryResolver items by collector ID plus host ID, concatenated and compared as one
 * culture-sensitive string.
 */
using System;
using System.Collections.Generic;

namespace CoreLib
{
    public class PartitionSettings : IComparer<RegistryResolver>
    {
        public int Compare(RegistryResolver x, RegistryResolver y)
        {
            string v1 = x.Collector.CollectorID + x.Host.HostID;
            string v2 = y.Collector.CollectorID + y.Host.HostID;

            return v1.CompareTo(v2);
        }
    }
}
