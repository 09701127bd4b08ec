// Replaces SsdpRadar.SsdpDevice (a device that answered an SSDP search); only the members callers use.
using System;
using System.Net;

namespace SsdpRadar
{
    public class SsdpDevice
    {
        public IPAddress RemoteEndPoint { get; set; }

        /// <summary>The SERVER header of the answer.</summary>
        public string Server { get; set; }

        /// <summary>The LOCATION header: where the device description is.</summary>
        public Uri Location { get; set; }

        /// <summary>The device description read from Location, or null when there is none.</summary>
        public DeviceInfo Info { get; set; }
    }

    public class DeviceInfo
    {
        public string FriendlyName { get; set; }
    }
}
