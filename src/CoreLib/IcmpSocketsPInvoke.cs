using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Seldevel.PacketGenerator;

namespace CoreLib
{
    /// <summary>
    /// ICMP echo probes through native sockets (DirectoryTable): a raw socket where allowed, else
    /// a datagram ICMP socket. One thread sends, one receives, one reports timeouts. Only IPv4
    /// targets are served.
    /// </summary>
    public class IcmpSocketsPInvoke : IPacketGenerator
    {
        public const string captionInstance = "IcmpSocketsPInvoke";

        private readonly BlockingCollection<PacketInformation> pendingRequests = new BlockingCollection<PacketInformation>();
        private readonly ConcurrentDictionary<ushort, PacketInformation> inFlightRequests = new ConcurrentDictionary<ushort, PacketInformation>();
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        private IntPtr socket = new IntPtr(-1);
        private ushort processIdentifier;
        private ushort nextSequence;
        private bool isStarted;

        public decimal PacketsSent { get; set; }

        public Action ThreadPrioritySetter { get; set; }

        public bool IsOverScheduled
        {
            get { return pendingRequests.Count > 10; }
        }

        public event MemoryTable ContextException;

        public event EventHandler<PacketInformation> OnPacketResponse;

        public void Start()
        {
            isStarted = true;
            processIdentifier = (ushort)Process.GetCurrentProcess().Id;
            socket = DirectoryTable.SearchPane();
            if (socket.ToInt64() == -1)
            {
                ContextException?.Invoke(new SocketException(Marshal.GetLastWin32Error()), ProjectInfo.captionInstance);
                return;
            }
            Task.Factory.StartNew(RunReceiver, TaskCreationOptions.LongRunning);
            Task.Factory.StartNew(RunSender, TaskCreationOptions.LongRunning);
            Task.Factory.StartNew(RunTimeoutWatcher, TaskCreationOptions.LongRunning);
        }

        public void EnsureStarted()
        {
            if (!isStarted)
                Start();
        }

        public void Stop()
        {
            if (!isStarted)
                return;
            isStarted = false;
            pendingRequests.CompleteAdding();
            cancellation.Cancel();
            if (socket.ToInt64() != -1)
                DirectoryTable.QuoteActivator(socket);
        }

        public void SendPackets(params PacketInformation[] packetRequests)
        {
            foreach (var packetRequest in packetRequests)
            {
                if (packetRequest.TargetAddress.AddressFamily != AddressFamily.InterNetwork)
                    throw new ArgumentException(AspectCollection.NavigateCondition(StubToken.NavigateCondition(0xd839), packetRequest.TargetAddress.AddressFamily, StubToken.NavigateCondition(0xd844)));
                if (packetRequest.PacketSize < 28)
                    throw new ArgumentException(ConfigManager.NavigateCondition(StubToken.NavigateCondition(0xd7e8), (short)28));
                pendingRequests.Add(packetRequest);
            }
        }

        private void RunSender()
        {
            ThreadPrioritySetter?.Invoke();
            try
            {
                foreach (var packetRequest in pendingRequests.GetConsumingEnumerable(cancellation.Token))
                {
                    var sequence = ++nextSequence;
                    if (nextSequence == ushort.MaxValue)
                        nextSequence = 0;
                    Send(packetRequest, sequence);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        private void Send(PacketInformation packetRequest, ushort sequence)
        {
            var icmpBytes = new QueueSerializer.IconFactory
            {
                captionInstance = QueueSerializer.FileConverter.uriPosition,
                cbz = 0,
                cca = processIdentifier,
                uriPosition = sequence,
                ccb = Enumerable.Repeat((byte)' ', packetRequest.PacketSize - 28).ToArray()
            }.NavigateCondition();

            if (!inFlightRequests.TryAdd(sequence, packetRequest))
            {
                ContextException?.Invoke(new Exception(StubToken.NavigateCondition(0xd8e9)), packetRequest.CollectorID);
                return;
            }
            try
            {
                // IP_TTL is 2 on Linux and 4 on Windows and BSD/macOS.
                int ttl = packetRequest.Hop;
                int ipTtl = RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? 2 : (int)SocketOptionName.IpTimeToLive;
                DirectoryTable.DeleteActivity(socket, (int)SocketOptionLevel.IP, ipTtl, ref ttl, sizeof(int));
                packetRequest.SetSentNow();
                if (DirectoryTable.EnablePage(socket, icmpBytes, packetRequest.TargetAddress) < 0)
                {
                    inFlightRequests.TryRemove(sequence, out PacketInformation _);
                    packetRequest.SetNotParticipating(null);
                    OnPacketResponse?.Invoke(this, packetRequest);
                }
            }
            catch (Exception ex)
            {
                ContextException?.Invoke(ex, packetRequest.CollectorID);
            }
        }

        private void RunReceiver()
        {
            ThreadPrioritySetter?.Invoke();
            byte[] buffer = MenuEditor.NavigateCondition(1024);
            while (!cancellation.IsCancellationRequested)
            {
                int byteCount = DirectoryTable.CloseStream(socket, AddressFamily.InterNetwork, buffer, out IPAddress replyAddress, out ushort _);
                if (byteCount < 0)
                {
                    if (!cancellation.IsCancellationRequested)
                        ContextException?.Invoke(new SocketException(Marshal.GetLastWin32Error()), ProjectInfo.captionInstance);
                    return;
                }
                HandleReply(buffer, byteCount, replyAddress);
            }
        }

        /// <summary>
        /// A raw socket hands over the IP header too (first byte 0x4_); a datagram socket only the
        /// ICMP message, with its identifier set by the system, so there only the sequence counts.
        /// Time exceeded and unreachable messages carry the probe's header after their own.
        /// </summary>
        private void HandleReply(byte[] buffer, int byteCount, IPAddress replyAddress)
        {
            try
            {
                long timestamp = QueueTree.NavigateCondition();
                bool hasIPHeader = (buffer[0] >> 4) == 4;
                int offset = hasIPHeader ? (buffer[0] & 0x0F) * 4 : 0;
                var type = (QueueSerializer.FileConverter)buffer[offset];

                int probeOffset;
                switch (type)
                {
                    case QueueSerializer.FileConverter.captionInstance:
                        probeOffset = offset;
                        break;
                    case QueueSerializer.FileConverter.propStoreList:
                    case QueueSerializer.FileConverter.parentColor:
                        probeOffset = offset + 8 + (buffer[offset + 8] & 0x0F) * 4;
                        break;
                    default:
                        return;
                }
                if (probeOffset + 8 > byteCount)
                    return;

                ushort identifier = BitConverter.ToUInt16(buffer, probeOffset + 4);
                ushort sequence = BitConverter.ToUInt16(buffer, probeOffset + 6);
                if (hasIPHeader && identifier != processIdentifier)
                    return;

                if (inFlightRequests.TryRemove(sequence, out PacketInformation request))
                {
                    request.SetDidReplyAtTimestamp(timestamp);
                    request.SetReplyAddress(replyAddress);
                    OnPacketResponse?.Invoke(this, request);
                }
            }
            catch (Exception ex)
            {
                ContextException?.Invoke(ex, ProjectInfo.captionInstance);
            }
        }

        private void RunTimeoutWatcher()
        {
            while (!cancellation.IsCancellationRequested)
            {
                long now = QueueTree.NavigateCondition();
                List<ushort> timedOut = inFlightRequests.Where(p => p.Value.TimeoutTimestamp != 0 && p.Value.TimeoutTimestamp <= now).Select(p => p.Key).ToList();
                foreach (var key in timedOut)
                {
                    if (inFlightRequests.TryRemove(key, out PacketInformation request))
                    {
                        request.SetDidTimeout();
                        OnPacketResponse?.Invoke(this, request);
                    }
                }
                cancellation.Token.WaitHandle.WaitOne(50);
            }
        }
    }
}
