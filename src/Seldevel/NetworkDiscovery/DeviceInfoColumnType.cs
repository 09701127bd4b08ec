namespace Seldevel.NetworkDiscovery
{
    /// <summary>
    /// Columns of the discovered device list, in the order of a device's export row.
    /// </summary>
    public enum DeviceInfoColumnType
    {
        IP,
        MacAddr,
        MacVender,
        Protocols,
        Descriptions,
        Hostname,
        PingLatency
    }
}
