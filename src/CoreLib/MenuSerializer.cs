/*
 * Sends ICMP echo requests for queued PacketInformation objects over IPv4 and IPv6 and matches the
 * replies back to them. SendPackets validates and queues requests. A sender task takes them in
 * order, gives each a 16-bit sequence number, records it in inFlightRequests and transmits it. Two
 * receiver tasks read replies, and HandleReply removes the matching in-flight entry, while a
 * fourth task removes entries whose deadline has passed; whichever removes an entry first reports
 * it. Start must run before requests are processed, and Stop ends the loops through the shared
 * cancellation token and the completed queue.
 */
namespace CoreLib
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using System.Threading.Tasks;

    using Utils;

    using Seldevel.PacketGenerator;

    [Obsolete("This generator is unsupported, instead use IcmpSocketsPInvoke")]
    public class MenuSerializer : IPacketGenerator
    {
        public const string captionInstance = "IcmpSocketsManaged";

        private decimal packetsSent;

        private Action threadPrioritySetter;

        /// <summary>
        /// Last sequence handed out; only SendQueuedPackets changes it.
        /// </summary>
        private ushort nextSequence;

        /// <summary>
        /// Low 16 bits of the process id, written into each echo request and checked on replies;
        /// for example, process id 70000 becomes 4464.
        /// </summary>
        private ushort processIdentifier;

        private CancellationToken cancellationToken;

        private Socket icmpV4Socket;

        private Socket icmpV6Socket;

        private byte[] probePacket;

        private bool isStarted;

        /// <summary>
        /// Requests waiting for the sender task: SendPackets adds them, SendQueuedPackets consumes
        /// them, and the count drives IsOverScheduled.
        /// </summary>
        private BlockingCollection<PacketInformation> pendingRequests = new BlockingCollection<PacketInformation>();

        /// <summary>
        /// Requests already sent, keyed by sequence number; an entry leaves through HandleReply or
        /// WatchTimeouts, and TryRemove lets only one of them report it.
        /// </summary>
        private ConcurrentDictionary<ushort, PacketInformation> inFlightRequests = new ConcurrentDictionary<ushort, PacketInformation>();

        private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Wakes WatchTimeouts when a request goes in flight or Stop is called, so it recomputes
        /// the next deadline instead of sleeping past it.
        /// </summary>
        private readonly AutoResetEvent requestAddedEvent = new AutoResetEvent(false);

        private AutoResetEvent probeSentEvent = new AutoResetEvent(false);

        public MenuSerializer()
        {
        }

        public decimal PacketsSent
        {
            get { return this.packetsSent; }
            set { this.packetsSent = value; }
        }

        /// <summary>
        /// Invoked at the start of the sender and both receiver tasks, so it must be assigned
        /// before Start; the timeout task does not call it.
        /// </summary>
        public Action ThreadPrioritySetter
        {
            get { return this.threadPrioritySetter; }
            set { this.threadPrioritySetter = value; }
        }

        /// <summary>
        /// True once more than ten requests are waiting, for example 11 queued and not yet taken by
        /// the sender.
        /// </summary>
        public bool IsOverScheduled
        {
            get { return this.pendingRequests.Count > 10; }
        }

        public event MemoryTable ContextException;

        public event EventHandler<PacketInformation> OnPacketResponse;

        public void Start()
        {
            this.isStarted = true;
            // The token is copied before any task starts because every loop checks it.
            this.cancellationToken = this.cancellationTokenSource.Token;
            // Truncated to ushort to fit the 16-bit identifier field.
            this.processIdentifier = (ushort) Process.GetCurrentProcess().Id;

            // Built once and reused for every probe; its identifier and sequence are 0, so
            // HandleReply matches its replies to nothing unless processIdentifier is also 0.
            this.probePacket = new QueueSerializer.IconFactory
                    {
                        captionInstance = QueueSerializer.FileConverter.uriPosition,
                        cbz = 0,
                        cca = 0,
                        uriPosition = 0,
                        ccb = MenuEditor.NavigateCondition(1)
                    }.NavigateCondition();

            // LongRunning asks for dedicated threads, since each of these loops blocks for its
            // whole life.
            Task.Factory.StartNew(this.RunIcmpV4Receiver, TaskCreationOptions.LongRunning);
            Task.Factory.StartNew(this.RunIcmpV6Receiver, TaskCreationOptions.LongRunning);
            Task.Factory.StartNew(this.RunSender, TaskCreationOptions.LongRunning);
            Task.Factory.StartNew(this.RunTimeoutWatcher, TaskCreationOptions.LongRunning);
        }

        public void EnsureStarted()
        {
            // Lets callers start lazily; a further call does nothing while isStarted is true.
            if (!this.isStarted)
            {
                this.Start();
            }
        }

        public void Stop()
        {
            if (!this.isStarted)
            {
                return;
            }

            // CompleteAdding lets the sender's loop finish once the queue drains, Cancel ends the
            // other loops at their next check (receivers check only after a receive returns), and
            // Set wakes WatchTimeouts if it is blocked.
            this.isStarted = false;
            this.pendingRequests.CompleteAdding();
            this.cancellationTokenSource.Cancel();
            this.requestAddedEvent.Set();
        }

        public void SendPackets(params PacketInformation[] packetRequests)
        {
            // Each request is checked before it is queued; if one fails, the earlier ones stay
            // queued and the rest are not added.
            foreach (var packetRequest in packetRequests)
            {
                switch (packetRequest.TargetAddress.AddressFamily)
                {
                    case AddressFamily.InterNetwork:
                        // An IPv4 echo needs a 20-byte IP header plus an 8-byte ICMP header, so
                        // SendIcmpV4 builds PacketSize - 28 payload bytes, which must not be
                        // negative.
                        if (packetRequest.PacketSize < 28)
                        {
                            throw new ArgumentException(ConfigManager.NavigateCondition(StubToken.NavigateCondition(0xd7e8), (short) 28));
                        }
                        break;

                    case AddressFamily.InterNetworkV6:
                        break;

                    default:
                        throw new ArgumentException(AspectCollection.NavigateCondition(StubToken.NavigateCondition(0xd839), packetRequest.TargetAddress.AddressFamily, StubToken.NavigateCondition(0xd844)));
                }

                this.pendingRequests.Add(packetRequest);
            }
        }

        private void WatchTimeouts()
        {
            FunctionSiteBitmapScope.NavigateCondition(StubToken.NavigateCondition(0xd861));

            // Nothing sets this, so waiting on it is a plain timed sleep.
            var manualResetEventSlim = new ManualResetEventSlim();

            while (!this.cancellationToken.IsCancellationRequested)
            {
                // Expired keys are gathered first and removed afterwards, so this loop does not
                // change the dictionary while enumerating it.
                List<ushort> timedOutKeys = new List<ushort>();
                // Treated as TimeSpan ticks, since the difference is passed to TimeSpan.FromTicks
                // below.
                long now = QueueTree.NavigateCondition();
                long nextCheckTimestamp = long.MaxValue;

                foreach (var pair in this.inFlightRequests)
                {
                    long requestTimeout = pair.Value.TimeoutTimestamp;

                    // A zero deadline means the request never expires here; only a reply removes
                    // it.
                    if (requestTimeout == 0)
                    {
                        // Wait indefinitely until signaled
                        continue;
                    }

                    if (requestTimeout <= now)
                    {
                        timedOutKeys.Add(pair.Key);
                    }
                    else if (requestTimeout < nextCheckTimestamp)
                    {
                        nextCheckTimestamp = requestTimeout;
                    }
                }

                foreach (var timedOutKey in timedOutKeys)
                {
                    PacketInformation request;

                    // TryRemove fails if HandleReply already took the entry, so a request is not
                    // reported as both replied and timed out.
                    if (this.inFlightRequests.TryRemove(timedOutKey, out request))
                    {
                        request.SetDidTimeout();

                        if (this.OnPacketResponse != null)
                        {
                            this.OnPacketResponse.Invoke(this, request);
                        }
                    }
                }

                if (nextCheckTimestamp <= now)
                {
                    // We've checked everything already. There's no point in waiting, signalled or otherwise
                    continue;
                }

                if (nextCheckTimestamp == long.MaxValue)
                {
                    // Nothing to time out, so wait indefinitely until theres something ready to watch or something gets canceled
                    this.requestAddedEvent.WaitOne();
                    continue;
                }

                var waitTicks = nextCheckTimestamp - now;

                // Deadlines under 500000 ticks (50 ms) away get a fixed 50 ms sleep; a deadline 20
                // ms away is checked after 50 ms, and new requests cannot cut that sleep short.
                if (waitTicks < 500000L)
                {
                    manualResetEventSlim.Wait(TimeSpan.FromTicks(500000L));
                }
                else
                {
                    // Otherwise wait until the nearest deadline, waking early when a new request
                    // goes in flight, since its deadline may be sooner.
                    TimeSpan notifyAfter = TimeSpan.FromTicks(waitTicks);
                    this.requestAddedEvent.WaitOne(notifyAfter);
                }
            }
        }

        private void HandleReply(byte[] buffer, int byteCount, IPAddress replyAddress)
        {
            var addressFamily = replyAddress.AddressFamily;

            try
            {
                // The arrival time is taken before any parsing, so parsing is not counted in the
                // reply time.
                var timestamp = QueueTree.NavigateCondition();

                // Offsets assume a 20-byte IPv4 header before the ICMP header, putting the ICMP
                // type at byte 20 and its code at byte 21.
                var ipHeaderType = (QueueSerializer.FileConverter) buffer[20];
                var icmpCode = buffer[21];

                short expectedHeaderLength;

                // Type 0 puts the identifier at byte 24 and the sequence at byte 26; the other
                // accepted type uses base 48, giving 52 and 54; any other type is ignored.
                switch (ipHeaderType)
                {
                    case 0:
                        expectedHeaderLength = 20;
                        break;

                    case QueueSerializer.FileConverter.propStoreList:
                        expectedHeaderLength = 48;
                        break;

                    default:
                        return;
                }

                // BitConverter reads these two fields in the machine's byte order.
                ushort identifier = BitConverter.ToUInt16(buffer, expectedHeaderLength + 4);
                ushort sequence = BitConverter.ToUInt16(buffer, expectedHeaderLength + 6);

                // Replies that carry a different identifier are dropped.
                if (identifier != this.processIdentifier)
                {
                    return;
                }

                PacketInformation request;

                // A sequence no longer in flight, because it was already answered or timed out, is
                // dropped here.
                if (this.inFlightRequests.TryRemove(sequence, out request))
                {
                    request.SetDidReplyAtTimestamp(timestamp);
                    request.SetReplyAddress(replyAddress);

                    this.OnPacketResponse.Invoke(this, request);
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading the buffer, such as a reply too short for the offsets
                // above, is reported instead of ending the receiver loop.
                this.ContextException.Invoke(ex, ProjectInfo.captionInstance);
            }
        }

        private void SendQueuedPackets()
        {
            // The sender uses its own sockets, separate from the ones the receivers read from.
            this.icmpV4Socket = this.CreateIcmpV4Socket();
            this.icmpV4Socket.Blocking = true;

            this.icmpV6Socket = this.CreateIcmpV6Socket();
            this.icmpV6Socket.Blocking = true;

            try
            {
                // Blocks until a request arrives, and ends once Stop has completed adding and the
                // queue is empty.
                foreach (var packetRequest in this.pendingRequests.GetConsumingEnumerable())
                {
                    // Sequences start at 1; after 65535 is used the counter resets to 0, so the
                    // next one is 1 again and 0 is never sent.
                    var sequence = ++this.nextSequence;

                    if (this.nextSequence == ushort.MaxValue)
                    {
                        this.nextSequence = 0;
                    }

                    switch (packetRequest.TargetAddress.AddressFamily)
                    {
                        case AddressFamily.InterNetwork:
                            this.SendIcmpV4(packetRequest, sequence);
                            break;

                        case AddressFamily.InterNetworkV6:
                            this.SendIcmpV6(packetRequest, sequence);
                            break;

                        default:
                            this.ContextException?.Invoke(new Exception(ConfigManager.NavigateCondition(StubToken.NavigateCondition(0xd8a6), packetRequest.TargetAddress.AddressFamily)), ProjectInfo.captionInstance);
                            break;
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        private void ReceiveIcmpV4()
        {
            Socket socket = this.CreateIcmpV4Socket();
            socket.Bind(new IPEndPoint(IPAddress.Any, 0));

            EndPoint remoteEndPoint = new IPEndPoint(IPAddress.None, 0);
            byte[] buffer = MenuEditor.NavigateCondition(1024);

            while (!this.cancellationToken.IsCancellationRequested)
            {
                int byteCount = socket.ReceiveFrom(buffer, ref remoteEndPoint);
                this.HandleReply(buffer, byteCount, MenuInvoker.NavigateCondition(remoteEndPoint).Address);
            }
        }

        private void ReceiveIcmpV6()
        {
            Socket socket = this.CreateIcmpV6Socket();
            socket.Bind(new IPEndPoint(IPAddress.IPv6Any, 0));

            EndPoint remoteEndPoint = new IPEndPoint(IPAddress.IPv6Any, 0);
            byte[] buffer = MenuEditor.NavigateCondition(1024);

            while (!this.cancellationToken.IsCancellationRequested)
            {
                int byteCount = socket.ReceiveFrom(buffer, ref remoteEndPoint);
                this.HandleReply(buffer, byteCount, MenuInvoker.NavigateCondition(remoteEndPoint).Address);
            }
        }

        /// <summary>
        /// Tries a datagram ICMP socket first; if the platform refuses it, tries a raw socket, and
        /// only that second failure is reported and rethrown.
        /// </summary>
        private Socket CreateIcmpV4Socket()
        {
            try
            {
                try
                {
                    return new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Icmp);
                }
                catch (SocketException)
                {
                }

                try
                {
                    return new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.Icmp);
                }
                catch (SocketException ex)
                {
                    this.ContextException.Invoke(ex, ProjectInfo.captionInstance);
                    throw;
                }
            }
            catch (Exception ex)
            {
                this.ContextException.Invoke(ex, ProjectInfo.captionInstance);
                throw;
            }
        }

        /// <summary>
        /// Uses the same datagram-then-raw fallback as CreateIcmpV4Socket, for ICMPv6.
        /// </summary>
        private Socket CreateIcmpV6Socket()
        {
            try
            {
                try
                {
                    return new Socket(AddressFamily.InterNetworkV6, SocketType.Dgram, ProtocolType.IcmpV6);
                }
                catch (SocketException)
                {
                }

                try
                {
                    return new Socket(AddressFamily.InterNetworkV6, SocketType.Raw, ProtocolType.IcmpV6);
                }
                catch (SocketException ex)
                {
                    this.ContextException.Invoke(ex, ProjectInfo.captionInstance);
                    throw;
                }
            }
            catch (Exception ex)
            {
                this.ContextException.Invoke(ex, ProjectInfo.captionInstance);
                throw;
            }
        }

        private void SendIcmpV4(PacketInformation packetRequest, ushort sequence)
        {
            // The payload is PacketSize - 28 space bytes, so the whole IPv4 packet is PacketSize
            // bytes; a PacketSize of 64 gives 36.
            var icmpv4Bytes = new QueueSerializer.IconFactory
                    {
                        captionInstance = QueueSerializer.FileConverter.uriPosition,
                        cbz = 0,
                        cca = this.processIdentifier,
                        uriPosition = sequence,
                        ccb = Enumerable.Repeat((byte) ' ', packetRequest.PacketSize - 28).ToArray()
                    }.NavigateCondition();

            // A sequence still in flight after the counter wraps cannot be added; this throw sits
            // outside the try block below, so ContextException does not see it.
            if (!this.inFlightRequests.TryAdd(sequence, packetRequest))
            {
                throw new Exception(StubToken.NavigateCondition(0xd8e9));
            }

            // Set only after the entry is added, so the woken watcher sees the new deadline.
            this.requestAddedEvent.Set();

            try
            {
                // When AllocateSolution is true and the request is a target probe, probePacket
                // goes out first with TTL 1, and the real send then waits up to 30 ms on
                // probeSentEvent.
                if (PackageLoader.AllocateSolution)
                {
                    if (packetRequest.IsTargetProbe)
                    {
                        this.icmpV4Socket.Ttl = (short) 1;
                        this.icmpV4Socket.SendTo(this.probePacket, new IPEndPoint(packetRequest.TargetAddress, 0));
                        this.probeSentEvent.WaitOne(30);
                    }
                }

                // TTL is set on every send because all requests share one socket and each carries
                // its own Hop.
                this.icmpV4Socket.Ttl = (short) packetRequest.Hop;
                // Marked as sent just before SendTo, so building the packet is not counted in the
                // measured time.
                packetRequest.SetSentNow();

                this.icmpV4Socket.SendTo(icmpv4Bytes, new IPEndPoint(packetRequest.TargetAddress, 0));
            }
            catch (SocketException ex)
            {
                // Socket errors are not reported, and the request stays in inFlightRequests until
                // a reply or its deadline removes it.
                var socketError = ex.SocketErrorCode;
            }
            catch (Exception ex)
            {
                this.ContextException.Invoke(ex, packetRequest.CollectorID);
            }
        }

        private void SendIcmpV6(PacketInformation packetRequest, ushort sequence)
        {
            try
            {

                // IPv6 sizes subtract 48 (a 40-byte IPv6 header plus 8 bytes of ICMPv6 header); a
                // PacketSize of 64 passes 16 as the payload length along with Cargo.
                var icmpv6Bytes = new QueueSerializer.GroupQueue
                        {
                            captionInstance = QueueSerializer.ActionLoader.firstName,
                            cbw = 0,
                            uriPosition = this.processIdentifier,
                            variableHeader = sequence,
                            cby = PackageService.UpdateOutline(packetRequest.PacketSize - 48, packetRequest.Cargo)
                        }.NavigateCondition();

                // Unlike the IPv4 path, this check is inside the try, so a duplicate sequence is
                // reported through ContextException.
                if (!this.inFlightRequests.TryAdd(sequence, packetRequest))
                {
                    // Can't key-match?!
                    throw new Exception(StubToken.NavigateCondition(0xd8e9));
                }

                this.requestAddedEvent.Set();

                this.icmpV6Socket.Ttl = (short) packetRequest.Hop;
                packetRequest.SetSentNow();
                this.icmpV6Socket.SendTo(icmpv6Bytes, new IPEndPoint(packetRequest.TargetAddress, 0));
            }
            catch (Exception ex)
            {
                this.ContextException.Invoke(ex, packetRequest.CollectorID);
            }
        }

        private void RunIcmpV4Receiver()
        {
            this.ThreadPrioritySetter.Invoke();
            this.ReceiveIcmpV4();
        }

        private void RunIcmpV6Receiver()
        {
            this.ThreadPrioritySetter.Invoke();
            this.ReceiveIcmpV6();
        }

        private void RunSender()
        {
            this.ThreadPrioritySetter.Invoke();
            this.SendQueuedPackets();
        }

        private void RunTimeoutWatcher()
        {
            this.WatchTimeouts();
        }

        /// <summary>
        /// Holds one received datagram; its setters are private, so the values are fixed at
        /// construction.
        /// </summary>
        private class ReceivedPacket
        {
            private long timestamp;

            private byte[] buffer;

            private EndPoint endPoint;

            public ReceivedPacket(long timestamp, EndPoint endPoint, byte[] buffer)
            {
                this.Timestamp = timestamp;
                this.Buffer = buffer;
                this.EndPoint = endPoint;
            }

            public long Timestamp
            {
                get { return this.timestamp; }
                private set { this.timestamp = value; }
            }

            public byte[] Buffer
            {
                get { return this.buffer; }
                private set { this.buffer = value; }
            }

            public EndPoint EndPoint
            {
                get { return this.endPoint; }
                private set { this.endPoint = value; }
            }
        }
    }
}
