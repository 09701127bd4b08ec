using System;
using CoreLib;

namespace Seldevel.PacketGenerator
{
    /// <summary>
    /// Sends probes and reports each one back through OnPacketResponse (reply, timeout or not
    /// participating); failures go to ContextException.
    /// </summary>
    public interface IPacketGenerator
    {
        decimal PacketsSent { get; set; }
        Action ThreadPrioritySetter { get; set; }
        bool IsOverScheduled { get; }
        event MemoryTable ContextException;
        event EventHandler<PacketInformation> OnPacketResponse;
        void Start();
        void Stop();
        void EnsureStarted();
        void SendPackets(params PacketInformation[] packetRequests);
    }

    /// <summary>
    /// Settings of one packet generator type; the settings classes add their own members.
    /// </summary>
    public interface IPacketGeneratorSettings
    {
    }
}
