using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;

namespace CoreLib
{
    /// <summary>
    /// The ICMP sender behind AspectList (LAN discovery sweeps): one echo request per call through
    /// System.Net.NetworkInformation.Ping. The system picks the source address and TOS, so those
    /// arguments are not applied.
    /// </summary>
    public class PingSender : AspectList
    {
        public async Task<ComponentTree> NavigateCondition(IPAddress captionInstance, IPAddress uriPosition, byte variableHeader, byte childUserData, int firstName, byte[] syncObjectList, CancellationToken currentPath)
        {
            using (var ping = new Ping())
            {
                PingReply reply = await ping.SendPingAsync(captionInstance, TimeSpan.FromMilliseconds(firstName), syncObjectList, new PingOptions(variableHeader, true), currentPath);
                if (reply.Status == IPStatus.Success || reply.Status == IPStatus.TtlExpired)
                    return new ComponentTree(captionInstance, reply.Address, TimeSpan.FromMilliseconds(reply.RoundtripTime), reply.Status.ToString());
                return new ComponentTree(captionInstance, reply.Status.ToString());
            }
        }

        public void Dispose()
        {
        }
    }
}
