using System;
using System.Net;
using CoreLib;

namespace Seldevel.PacketGenerator
{
    /// <summary>
    /// One probe of a trace and, once answered, its result. Times are QueueTree ticks (100 ns);
    /// latencies are milliseconds or one of the LatencyValue markers.
    /// </summary>
    public class PacketInformation
    {
        public PacketInformation(string collectorID, DateTime traceDateTime, IPAddress targetAddress, string pingTypeID, ushort hop, int packetSize, TimeSpan timeout, TimeSpan interHopDelay, byte tosDSCPHeaderByte, byte[] cargo, bool allowPacketFragmentation, string networkInterface)
        {
            CollectorID = collectorID;
            TraceDateTime = traceDateTime;
            TargetAddress = targetAddress;
            PingTypeID = pingTypeID;
            Hop = hop;
            PacketSize = packetSize;
            Timeout = timeout;
            InterHopDelay = interHopDelay;
            TosDSCPHeaderByte = tosDSCPHeaderByte;
            Cargo = cargo;
            AllowPacketFragmentation = allowPacketFragmentation;
            NetworkInterface = networkInterface;
            Latency = LatencyValue.NotMeasured;
        }

        public string CollectorID { get; private set; }
        public DateTime TraceDateTime { get; private set; }
        public IPAddress TargetAddress { get; private set; }
        public string PingTypeID { get; private set; }
        public ushort Hop { get; private set; }
        public int PacketSize { get; private set; }
        public TimeSpan Timeout { get; private set; }
        public TimeSpan InterHopDelay { get; private set; }
        public byte TosDSCPHeaderByte { get; private set; }
        public byte[] Cargo { get; private set; }
        public bool AllowPacketFragmentation { get; private set; }
        public string NetworkInterface { get; private set; }
        public IPacketGeneratorSettings GeneratorSettings { get; set; }
        public long TraceNumber { get; set; }

        public bool IsTargetProbe { get; private set; }
        public IPAddress ReplyAddress { get; private set; }
        public float Latency { get; private set; }
        public long SentTimestamp { get; private set; }

        /// <summary>
        /// When the probe counts as timed out; 0 when it has no timeout.
        /// </summary>
        public long TimeoutTimestamp { get; private set; }

        public bool IsTimeout { get; private set; }
        public bool IsNotParticipating { get; private set; }
        public string NotParticipatingReason { get; private set; }

        /// <summary>
        /// Set by the scheduler for a reply it no longer wants (its trace was cut short).
        /// </summary>
        public bool IsIgnore { get; set; }

        public bool IsTimeoutOrNotParticipating
        {
            get { return IsTimeout || IsNotParticipating; }
        }

        public bool IsTargetIP
        {
            get { return ReplyAddress != null && ReplyAddress.Equals(TargetAddress); }
        }

        /// <summary>
        /// The target probe goes out with the largest TTL, so it reaches the target however far
        /// away; the engine files its answer apart from the hops.
        /// </summary>
        public void MakeTargetProbe()
        {
            IsTargetProbe = true;
            Hop = byte.MaxValue;
        }

        public void SetSentNow()
        {
            SentTimestamp = QueueTree.NavigateCondition();
            TimeoutTimestamp = Timeout > TimeSpan.Zero ? SentTimestamp + Timeout.Ticks : 0;
        }

        public void SetDidReplyNow()
        {
            SetDidReplyAtTimestamp(QueueTree.NavigateCondition());
        }

        public void SetDidReplyAtTimestamp(long timestamp)
        {
            Latency = (float)TimeSpan.FromTicks(timestamp - SentTimestamp).TotalMilliseconds;
        }

        public void SetLatency(float latency)
        {
            Latency = latency;
        }

        public void SetReplyAddress(IPAddress replyAddress)
        {
            ReplyAddress = replyAddress;
        }

        /// <summary>
        /// No answer: the probe is lost and has no reply address (IPAddress.None).
        /// </summary>
        public void SetDidTimeout()
        {
            IsTimeout = true;
            Latency = LatencyValue.Lost;
            ReplyAddress = IPAddress.None;
        }

        public void SetNotParticipating(string reason)
        {
            IsNotParticipating = true;
            NotParticipatingReason = reason;
            Latency = LatencyValue.Lost;
            if (ReplyAddress == null)
                ReplyAddress = IPAddress.None;
        }
    }
}
