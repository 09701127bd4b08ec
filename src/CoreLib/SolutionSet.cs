using System.Threading.Tasks;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Net;
using System.IO;
using Seldevel.ImportExport;
using Seldevel.Model;

namespace CoreLib 
{
    /// <summary>
    /// Parses one binary trace file into a data store. Instances are single-use: only
    /// EnableDirectory creates one, and ReadHeader disposes its reader at the end.
    /// </summary>
    public class SolutionSet
    {
        private SolutionSet()
        {
        }

        public ContextSettings PptHeader { get; private set; }

        public DeploymentTree PptMetadata { get; set; }

        public uint PptCRC { get; set; }

        public int PptHostCount { get; set; }

        public int PptRouteCount { get; set; }

        public List<StubResolver> PptRoutes { get; set; }

        public int PptTotalSampleCount { get; set; }

        public List<DateTime> PptSampleTimes { get; set; }

        public List<FileStream> PptHosts { get; set; }

        public int PptCommentCount { get; set; }

        public List<BuilderDesigner> PptComments { get; set; }

        BinaryReader _binaryReader;

        /// <summary>
        /// Files older than the version checked below store the count in a single byte, newer ones
        /// as a 32-bit int, so the byte form caps counts at 255.
        /// </summary>
        private int ReadCount()
        {
            int count = 0;
            if (FileSettings.NavigateCondition(PptHeader.FileVersion, 2.32M))
            {
                count = Convert.ToInt32(_binaryReader.ReadByte());
            }
            else
            {
                count = _binaryReader.ReadInt32();
            }

            return CheckCount(count);
        }

        /// <summary>
        /// Rejects negative counts read from the file so later loops and allocations never see
        /// them. Zero passes and yields an empty collection.
        /// </summary>
        private static int CheckCount(int count)
        {
            if (count < 0)
            {
                throw new InvalidDataException();
            }
            return count;
        }

        /// <summary>
        /// Each hop index must name a host already counted in PptHostCount, so later lookups into
        /// PptHosts cannot go out of range.
        /// </summary>
        private void ReadRouteHostIndex(StubResolver route)
        {
            route.HostIndexes = DomainSet.NavigateCondition(route.HopCount);
            for (var i = 0; i < route.HopCount; i++)
            {
                var hostIndex = _binaryReader.ReadInt32();
                if (hostIndex < 0 || hostIndex >= PptHostCount)
                {
                    throw new InvalidDataException();
                }
                route.HostIndexes[i] = hostIndex;
            }
        }

        private void ReadRoutes()
        {
            PptRoutes = new List<StubResolver>();
            for (var i = 0; i < PptRouteCount; i++)
            {
                var route = new StubResolver();
                route.HopCount = ReadCount();
                // SampleStart is checked for sign but SampleEnd is not, because a zero SampleEnd
                // on the last route is patched after the total sample count is read.
                route.SampleStart = CheckCount(_binaryReader.ReadInt32());
                route.SampleEnd = _binaryReader.ReadInt32();
                this.ReadRouteHostIndex(route);
                PptRoutes.Add(route);
            }
        }

        /// <summary>
        /// Host IDs are the zero-based read order. Parse registers them in the store as HostID + 2,
        /// and route lookups depend on that same offset.
        /// </summary>
        private void ReadHosts()
        {
            PptHosts = new List<FileStream>();
            for (var i = 0; i < PptHostCount; i++)
            {
                var host = new FileStream();
                host.HostID = i;
                host.IPAddress = ComponentToken.AllocateSolution(_binaryReader);
                host.HostName = ComponentToken.AllocateSolution(_binaryReader);
                if (FileHelper.NavigateCondition(PptHeader.FileVersion, 4M))
                {
                    host.UniqueID = ComponentToken.AllocateSolution(_binaryReader);
                }
                host.SampleCount = CheckCount(_binaryReader.ReadInt32());
                // Each latency is two bytes, so this keeps SampleCount * 2 from overflowing int.
                // For example, 1,073,741,824 samples would double past int.MaxValue.
                if (host.SampleCount > int.MaxValue / 2)
                {
                    throw new InvalidDataException();
                }
                host.StartOffset = _binaryReader.ReadInt32();
                var latencyToReadCount = host.SampleCount * 2;
                var latencyBytes = _binaryReader.ReadBytes(latencyToReadCount);
                // ReadBytes returns fewer bytes at end of stream instead of throwing, so a
                // truncated file is reported here rather than left as zero latencies.
                if (latencyBytes.Length != latencyToReadCount)
                {
                    throw new EndOfStreamException();
                }
                var latencies = IconLayout.NavigateCondition(host.SampleCount);
                // BlockCopy reinterprets the raw bytes as shorts in machine byte order. Five
                // samples take 10 bytes and give 5 shorts.
                Buffer.BlockCopy(latencyBytes, 0, latencies, 0, latencyToReadCount);
                host.Latencies = new List<short>(latencies);
                PptHosts.Add(host);
            }
        }

        private void ReadComments()
        {
            PptCommentCount = CheckCount(_binaryReader.ReadInt32());
            this.PptComments = new List<BuilderDesigner>();
            for (var i = 0; i < PptCommentCount; i++)
            {
                var comment = new BuilderDesigner();
                comment.Comment = ComponentToken.AllocateSolution(_binaryReader);
                // SampleNum and HostNum are not range-checked here. Parse drops comments whose
                // SampleNum falls outside the sample time list.
                comment.SampleNum = _binaryReader.ReadInt32();
                comment.HostNum = _binaryReader.ReadInt32();
                this.PptComments.Add(comment);
            }
        }

        /// <summary>
        /// Fractions come after the comments in the stream, one block per host in PptHosts order,
        /// each the same length as that host's latency block.
        /// </summary>
        private void ReadLatencyFractions()
        {
            foreach (var host in PptHosts)
            {
                var latencyToReadCount = host.SampleCount * 2;
                var fractionBytes = _binaryReader.ReadBytes(latencyToReadCount);
                if (fractionBytes.Length != latencyToReadCount)
                {
                    throw new EndOfStreamException();
                }
                var latencyFractions = IconLayout.NavigateCondition(host.SampleCount);
                Buffer.BlockCopy(fractionBytes, 0, latencyFractions, 0, latencyToReadCount);
                host.LatencyFractions = new List<short>(latencyFractions);
            }
        }

        /// <summary>
        /// Reads everything from the header to the end of the stream. The order of reads below is
        /// the file layout and must not be reordered.
        /// </summary>
        private void ReadHeader(Stream stream, string password)
        {
            _binaryReader = new BinaryReader(stream, System.Text.Encoding.UTF8);
            string targetIPAddress;
            string targetName;
            PptHeader = ContextSettings.NavigateCondition(_binaryReader, out targetIPAddress, out targetName);
            // The two bytes after the header are consumed before the deflate stream is layered on,
            // so they are never fed to the decompressor.
            if (PptHeader.IsCompressed)
            {
                var skip = _binaryReader.ReadBytes(2);
            }

            if (PptHeader.IsCompressed)
            {
                // From here on, every read goes through decompression over the same base stream.
                var deflateStream = new System.IO.Compression.DeflateStream(_binaryReader.BaseStream, System.IO.Compression.CompressionMode.Decompress);
                _binaryReader = new BinaryReader(deflateStream, System.Text.Encoding.UTF8);
            }

            if (FileHelper.NavigateCondition(PptHeader.FileVersion, 4.1M))
            {
                PptMetadata = DeploymentTree.NavigateCondition(_binaryReader);
            }
            else
            {
                PptMetadata = new DeploymentTree();
                PptMetadata.TargetIP = targetIPAddress;
                PptMetadata.TargetName = targetName;
            }

            // Between the two version bounds the time offset is stored in the file. Versions below
            // the lower bound use the local machine's UTC offset in minutes with the sign flipped,
            // so UTC+9 gives -540.
            if (FileHelper.NavigateCondition(PptHeader.FileVersion, 4.01M))
            {
                if (FileSettings.NavigateCondition(PptHeader.FileVersion, 4.1M))
                {
                    PptMetadata.TimeOffset = _binaryReader.ReadInt16();
                }
            }
            else if (FileSettings.NavigateCondition(PptHeader.FileVersion, 4.01M))
            {
                PptMetadata.TimeOffset = (int)Math.Round(TimeZoneInfo.Local.BaseUtcOffset.TotalMinutes * -1);
            }

            var isCheckPassword = false;
            if (FileHelper.NavigateCondition(PptHeader.FileVersion, 4.01M))
            {
                PptCRC = _binaryReader.ReadUInt32();
                isCheckPassword = true;
            }

            // A password is rejected if the file version carries no CRC. A stored CRC of zero
            // accepts any password.
            if (!String.IsNullOrEmpty(password))
            {
                var crc = BuilderCollection.UpdateOutline(System.Text.Encoding.UTF8.GetBytes(password));
                if (!isCheckPassword || (PptCRC != 0 && crc != PptCRC))
                {
                    throw new CrcValidationFailedException(isCheckPassword);
                }
            }

            PptHostCount = CheckCount(_binaryReader.ReadInt32());
            PptRouteCount = CheckCount(_binaryReader.ReadInt32());
            this.ReadRoutes();
            PptTotalSampleCount = CheckCount(_binaryReader.ReadInt32());
            // A zero SampleEnd on the last route means it runs to the final sample. With 100 total
            // samples, SampleEnd becomes 99.
            if (PptRouteCount > 0 && PptRoutes[PptRouteCount - 1].SampleEnd == 0)
            {
                PptRoutes[PptRouteCount - 1].SampleEnd = PptTotalSampleCount - 1;
            }

            // Index 0 holds the trace start time. The samples follow at index 1 onward, so sample
            // n's time sits at index n + 1.
            PptSampleTimes = new List<DateTime>();
            if (FileHelper.NavigateCondition(PptHeader.FileVersion, 2.31M))
            {
                var hiddenStartTimeToTicks = _binaryReader.ReadDouble();
                if (hiddenStartTimeToTicks == 0)
                    PptSampleTimes.Add(DateTime.MinValue);
                else
                    PptSampleTimes.Add(ComponentToken.NavigateCondition(hiddenStartTimeToTicks, PptMetadata.TimeOffset));
            }
            else
            {
                PptSampleTimes.Add(DateTime.MinValue);
            }

            for (var i = 0; i < PptTotalSampleCount; i++)
            {
                PptSampleTimes.Add(ComponentToken.NavigateCondition(_binaryReader.ReadDouble(), PptMetadata.TimeOffset));
            }

            this.ReadHosts();
            this.ReadComments();
            if (PptMetadata.LatencyFractions)
            {
                this.ReadLatencyFractions();
            }

            // If the host offsets plus their sample counts exactly fill the list, no start slot
            // was stored, so one is inserted to keep the index shift of one.
            if (isCheckPassword)
            {
                // Max throws on an empty sequence, so this step assumes at least one host.
                int traceMaxSampleCount = PptHosts.Max(x => x.SampleCount + x.StartOffset);
                if (traceMaxSampleCount == PptSampleTimes.Count)
                {
                    PptSampleTimes.Insert(0, DateTime.MinValue);
                }
            }

            // An unknown start time is estimated from the first two sample times, and only when
            // both exist.
            if (PptSampleTimes[0] == DateTime.MinValue)
            {
                //日付のずれから変更するログの最初のサンプルは開始日時を自動で決める
                if (PptSampleTimes.Count > 2)
                {
                    PptSampleTimes[0] = PartitionEditor.NavigateCondition(PptSampleTimes[1], ReferenceService.NavigateCondition(PptSampleTimes[2], PptSampleTimes[1]));
                }
            }

            _binaryReader.Dispose();
        }

        private IPAddress GetIPAddress(string ipAddress)
        {
            if (ipAddress == null || (ipAddress == StubToken.NavigateCondition(3670) || ipAddress == StubToken.NavigateCondition(3)))
            {
                return IPAddress.None;
            }
            else
            {
                return IPAddress.Parse(ipAddress);
            }
        }

        /// <summary>
        /// Returns the time of the slot after the sample and sets time to the gap before it. Past
        /// the list's end it steps one second per sample beyond the last time.
        /// </summary>
        private DateTime GetAdditionalSampleTime(int sample, out TimeSpan time)
        {
            DateTime toTime;
            if ((sample + 1) < PptSampleTimes.Count)
            {
                toTime = PptSampleTimes[sample + 1];
                time = toTime - PptSampleTimes[sample];
            }
            else
            {
                time = TimeSpan.FromSeconds(1);
                var lastTime = PptSampleTimes.Last();
                toTime = lastTime.AddSeconds(time.TotalSeconds * (sample + 1 - PptSampleTimes.Count + 1));
            }
            return toTime;
        }

        /// <summary>
        /// Validates the trace against the store, adds hosts, routes and sample sets, then
        /// comments. Progress is reported and cancellation checked roughly every 1%.
        /// </summary>
        private void Parse(ViewInvoker dataManager, Stream stream, Seldevel.Model.ProgressInfo progress, string password, int traceMaxID = -1)
        {
            this.ReadHeader(stream, password);
            System.Net.IPAddress traceAddress;
            if (!IPAddress.TryParse(PptMetadata.TargetIP, out traceAddress))
                throw new Exception(ProjectResolver.NavigateCondition(StubToken.NavigateCondition(65655), PptMetadata.TargetIP, StubToken.NavigateCondition(65702)));


            // When the store already has a first host with an address, the trace target must match
            // it.
            if (dataManager.IncreaseTextFile?.IPAddress != null)
            {
                if (!dataManager.IncreaseTextFile.IPAddress.Equals(traceAddress))
                {
                    throw new Exception(StubToken.NavigateCondition(65727));
                }
            }

            var token = progress.CancelTokenSource.Token;
            token.ThrowIfCancellationRequested();

            if (dataManager == null)
            {
                throw new Exception(StubToken.NavigateCondition(65861));
            }

            if (dataManager.EnableDirectory)
            {
                throw new Exception(StubToken.NavigateCondition(65940));
            }

            if (dataManager.Entities == null)
            {
                throw new Exception(StubToken.NavigateCondition(66082));
            }

            var firstHost = dataManager.IncreaseTextFile;

            foreach (var traceHost in PptHosts)
            {
                token.ThrowIfCancellationRequested();

                var traceHostIPAddress = this.GetIPAddress(traceHost.IPAddress);

                var isHostName = Uri.CheckHostName(traceHost.HostName) != UriHostNameType.Unknown || traceHost.HostName == StubToken.NavigateCondition(3) || traceHost.HostName == StubToken.NavigateCondition(3637);
                var hostname = isHostName ? traceHost.HostName : ProjectInfo.captionInstance;
                if (hostname == null)
                {
                    //IP address or invalid host name
                    hostname = traceHostIPAddress.ToString();
                }

                var name = isHostName ? ProjectInfo.captionInstance : traceHost.HostName;

                // The + 2 offset must match the GetHostByHostID lookup used for the routes.
                var newHost = new ReferenceContext(traceHost.HostID + 2, hostname, traceHostIPAddress, name);
                dataManager.Hosts.AddHostWithKnownID(newHost);
            }

            if (firstHost != null && firstHost.AllocateSolution(traceAddress))
            {
                dataManager.Hosts.SetTargetHost(firstHost);
            }
            else
            {
                dataManager.Hosts.SetTargetHost(dataManager.Hosts.GetOrAddHost(dataManager.CloseDialog, PptMetadata.TargetName, traceAddress, string.Empty, ProjectToken.captionInstance));
            }

            var validSampleTime = new TimeSpan();
            var traceSampleCount = 0F;
            var totalSampleCount = 0F;
            var percent = 0F;
            // Counts hop-sample pairs first so the progress fraction has a denominator. An empty
            // range adds nothing.
            foreach (var traceRoute in PptRoutes)
            {
                var indexes = traceRoute.HostIndexes;
                for (var i = 0; i < indexes.Length; i++)
                {
                    for (var sample = traceRoute.SampleStart; sample < traceRoute.SampleEnd; sample++)
                    {
                        totalSampleCount += 1F;
                    }
                }
            }

            var traceIntermediateSamples = new Dictionary<int, ContextEditor>();
            for (var routeIndex = 0; routeIndex < PptRoutes.Count; routeIndex++)
            {
                var route = PptRoutes[routeIndex];

                var sampleAndSetPairForMerge = new ConnectionEditor<int, DirectoryHelper>();

                var hosts = DeviceProvider.NavigateCondition(route.HostIndexes.Length);
                //get correct host
                for (var i = 0; i < route.HostIndexes.Length; i++)
                {
                    var hostID = route.HostIndexes[i];
                    var host = PptHosts[hostID];
                    // A hop whose address equals the target host maps to the target, otherwise to
                    // the host registered under its offset ID. A missing host aborts with the
                    // route index.
                    var actualHost = this.GetIPAddress(host.IPAddress).Equals(dataManager.Hosts.TargetHost.IPAddress) ? dataManager.Hosts.TargetHost : dataManager.Hosts.GetHostByHostID(hostID + 2);
                    hosts[i] = actualHost ?? throw new Exception(String.Format(StubToken.NavigateCondition(66177), ProjectResolver.NavigateCondition(host.HostName, StubToken.NavigateCondition(304), host.IPAddress), routeIndex));
                }
                var traceIntermediate = new ContextEditor(hosts);

                for (var i = 0; i < route.HostIndexes.Length; i++)
                {
                    var hostID = route.HostIndexes[i];
                    var host = PptHosts[hostID];
                    for (var sample = route.SampleStart; sample < route.SampleEnd; sample++)
                    {
                        traceSampleCount += 1F;
                        var latestPercent = traceSampleCount / totalSampleCount;
                        if (latestPercent - percent > 0.01F)
                        {
                            percent = latestPercent;
                            progress.UpdateProgress(latestPercent * 100F, ProjectInfo.captionInstance);
                            token.ThrowIfCancellationRequested();
                        }

                        DirectoryHelper sampleAndSetForGetOrAdd;
                        // All hops of a route share one sample set per sample index, so the first
                        // hop creates it and later hops add their latencies.
                        if (!sampleAndSetPairForMerge.TryGetValue(sample, out sampleAndSetForGetOrAdd))
                        {
                            sampleAndSetForGetOrAdd = new DirectoryHelper(traceIntermediate) { IsComplete = true };
                            sampleAndSetForGetOrAdd.TraceDatime = this.GetAdditionalSampleTime(sample, out validSampleTime);
                            sampleAndSetForGetOrAdd.TraceInterval = validSampleTime;
                            if (sample == 0)
                            {
                                sampleAndSetForGetOrAdd.IsStartTrace = true;
                            }
                            sampleAndSetPairForMerge.Add(sample, sampleAndSetForGetOrAdd);
                        }

                        var hopSampleIndex = sample - host.StartOffset;
                        var latency = LatencyValue.Lost;
                        // A sample outside this host's stored range keeps the default latency.
                        if (hopSampleIndex >= 0 && host.Latencies.Count > hopSampleIndex)
                        {
                            if (PptMetadata.LatencyFractions)
                            {
                                // The fraction is read in ten-thousandths and added to the whole
                                // part.
                                latency = ComponentToken.CloneFile(host.Latencies[hopSampleIndex]) + (float)ToolboxDictionary.NavigateCondition(Drive.NavigateCondition(DriveManager.NavigateCondition(host.LatencyFractions[hopSampleIndex]), 10000M));
                            }
                            else
                            {
                                latency = ComponentToken.CloneFile(host.Latencies[hopSampleIndex]);
                            }
                        }

                        // This marker value flags a new trace start and records no latency for the
                        // hop.
                        if (latency == LatencyValue.Skipped)
                        {
                            sampleAndSetForGetOrAdd.IsStartTrace = true;
                        }
                        else
                        {
                            if (latency == LatencyValue.NotMeasured || latency == LatencyValue.Pending || latency == LatencyValue.Unknown)
                            {
                                latency = LatencyValue.Lost;
                            }
                            // Hop numbers stored here are one-based.
                            sampleAndSetForGetOrAdd.HostLatencies.UpdateOutline((UInt16)(i + 1), latency);
                        }
                    }
                }

                bool containsTrace;
                // Routes are deduplicated by hash code. A repeated hash asks the store to resolve
                // the route, and only then are samples merged by time.
                if (traceIntermediateSamples.ContainsKey(traceIntermediate.GetHashCode()))
                {
                    traceIntermediate = dataManager.Entities.Routes.EnableDirectory(traceIntermediate, out containsTrace);
                    if (!containsTrace)
                    {
                        traceIntermediateSamples.Add(traceIntermediate.GetHashCode(), traceIntermediate);
                    }
                }
                else
                {
                    containsTrace = false;
                    dataManager.Entities.Routes.PrintAddin(traceIntermediate);
                    traceIntermediateSamples.Add(traceIntermediate.GetHashCode(), traceIntermediate);
                }

                if (containsTrace)
                {
                    foreach (var traceSample in sampleAndSetPairForMerge.ShowStore)
                    {
                        token.ThrowIfCancellationRequested();
                        traceSample.NavigateCondition = traceIntermediate;
                        try
                        {
                            // Merged samples overwrite by timestamp. An ArgumentException is
                            // rethrown with the local date and time of the sample.
                            dataManager.Entities.SampleSets[traceSample.TraceDatime] = traceSample;
                        }
                        catch (ArgumentException ex)
                        {
                            throw new Exception(
                                String.Format(
                                    StubToken.NavigateCondition(66298),
                                    traceSample.TraceDatime.ToLocalTime().Date,
                                    Utils.SolutionManagerBitmapScope.CloseDialog(traceSample.TraceDatime.ToLocalTime())
                                ),
                                ex);
                        }
                    }
                }
                else
                {
                    var idx = dataManager.Entities.SampleSets.IncreaseReference(sampleAndSetPairForMerge.ShowStore);
                    // When traceMaxID is given, the oldest sets are removed from index 0 so at
                    // most traceMaxID remain.
                    if (traceMaxID != -1)
                    {
                        if (traceMaxID < dataManager.Entities.SampleSets.Count)
                        {
                            dataManager.Entities.SampleSets.PrintMemory(0, dataManager.Entities.SampleSets.Count - traceMaxID);
                        }
                    }
                }
            }

            foreach (var traceComment in PptComments)
            {
                // SampleNum -1 maps to the start time. Other values map to SampleNum + 1.
                if (traceComment.SampleNum >= -1 && traceComment.SampleNum < PptSampleTimes.Count - 1)
                {
                    var toTime = PptSampleTimes[traceComment.SampleNum + 1];
                    var commentText = traceComment.Comment;
                    dataManager.Entities.Comments.Add(toTime, commentText);
                }
            }
        }

        /// <summary>
        /// Runs the parse on the thread pool. Faults and cancellation surface through the returned
        /// task.
        /// </summary>
        public static Task CloseDialog(ViewInvoker dataManager, Stream stream, Seldevel.Model.ProgressInfo progress, string password, int traceMaxID = -1)
        {
            return Task.Run(() => { SolutionSet.EnableDirectory(dataManager, stream, progress, password, traceMaxID); });
        }

        public static void EnableDirectory(ViewInvoker dataManager, Stream stream, Seldevel.Model.ProgressInfo progress, string password, int traceMaxID = -1)
        {
            var binaryParser = new SolutionSet();
            binaryParser.Parse(dataManager, stream, progress, password, traceMaxID);
        }
    }
}
