using System;
using System.Diagnostics;
using System.Net;
using System.Threading;
using CoreLib;
using Jint;
using Seldevel.PacketGenerator;

namespace Seldevel.PacketGenerator {
    public class MenuItemSite : IPacketGenerator {

        public decimal PacketsSent { get; set; }
        public Action ThreadPrioritySetter { get; set; }
        public bool IsOverScheduled {
            get {
                return false;
            }
        }
        public event MemoryTable ContextException;
        public event EventHandler<PacketInformation> OnPacketResponse;

        private bool _started = false;
        /// <summary>
        /// -M and -m both set to the hop, so a run probes exactly one TTL with one query (-q 1) and
        /// prints a single result line.
        /// </summary>
        private const string cTracerouteCommand = "traceroute -n -q 1 -P ICMP -w {timeout} -M {hop} -m {hop} {target}";

        public MenuItemSite() {
        }

        public void Stop() {
            if (!_started)
                return;

            _started = false;
        }

        public void Start() {
            _started = true;
        }

        public void EnsureStarted() {
            if (!_started)
                this.Start();
        }

        /// <summary>
        /// Example: a 2.6 s timeout and hop 5 give "-w 3 -M 5 -m 5"; the template has no
        /// {packetSize} slot, so that replacement leaves it unchanged.
        /// </summary>
        private string BuildCommandString(string command, IPAddress destainationAddress, TimeSpan timeout, UInt16 hop, int packetSize) {
            var buf = command.Replace("{timeout}", Math.Round(timeout.TotalSeconds).ToString());
            buf = buf.Replace("{hop}", hop.ToString());
            buf = buf.Replace("{target}", destainationAddress.ToString());
            buf = buf.Replace("{packetSize}", packetSize.ToString());
            return buf;
        }

        /// <summary>
        /// Expects "hop address latency ..." tokens from numeric output; "*" in the address slot
        /// means the hop timed out. A shorter or non-numeric line throws, and the caller reports it
        /// as a ContextException.
        /// </summary>
        private void UpdateOutline(PacketInformation p, string line) {
            string[] s = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (s[1] == "*") {
                p.SetDidTimeout();
            } else {
                IPAddress ip = IPAddress.Parse(s[1]);
                float latency = float.Parse(s[2]);

                p.SetLatency(latency);
                p.SetReplyAddress(ip);
            }
        }

        /// <summary>
        /// Requests run one after another; async void means callers get no completion signal and
        /// results arrive only through the events.
        /// </summary>
        public async void SendPackets(params PacketInformation[] packetRequests) {
            foreach (PacketInformation p in packetRequests) {
                try {
                    var cmd = BuildCommandString(cTracerouteCommand, p.TargetAddress, p.Timeout, p.Hop, p.PacketSize);
                    // Splits at the first space only, so the program name is separated from its
                    // full argument string.
                    string[] commandParts = cmd.Split(new char[] { ' ' }, 2);
                    var cmdName = commandParts[0];
                    var cmdArgs = commandParts[1];
                    Process tracerouteProcess = new Process() {
                        StartInfo = new ProcessStartInfo() {
                            FileName = cmdName,
                            Arguments = cmdArgs,
                            RedirectStandardOutput = true,
                            RedirectStandardError = true,
                            UseShellExecute = false
                        }
                    };

                    tracerouteProcess.Start();
                    // Only the first output line is read, which matches the single-hop,
                    // single-query command.
                    var line = await tracerouteProcess.StandardOutput.ReadLineAsync();
                    this.UpdateOutline(p, line);

                    if (OnPacketResponse != null) {
                        OnPacketResponse(this, p);
                    }
                } catch (Exception ex) {
                    ContextException(ex, p.CollectorID);
                }
            }
        }

    }

}
