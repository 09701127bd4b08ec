namespace Seldevel.NetworkDiscovery
{
    /// <summary>
    /// Names and descriptions of the LAN discovery protocols. The names are also the protocol
    /// tags stored on each discovered device, so a device seen by two protocols carries both.
    /// </summary>
    public static class StringConstants
    {
        public const string PROTO_SUBNET_SCAN_NAME = "Subnet Ping";
        public const string PROTO_SUBNET_SCAN_DESC = "Pings every address of the local IPv4 subnets";
        public const string PROTO_MDNS_NAME = "mDNS";
        public const string PROTO_MDNS_DESC = "Browses services announced by multicast DNS (Zeroconf)";
        public const string PROTO_SSDP_NAME = "SSDP";
        public const string PROTO_SSDP_DESC = "Searches for UPnP devices by SSDP multicast";
        public const string PROTO_ARP_NAME = "ARP";
        public const string PROTO_ARP_DESC = "Reads the devices this machine knows from its ARP table";
    }
}
