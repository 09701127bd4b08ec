/*
 * Serialises a trace session into a binary stream: CollectData first gathers hop lists, per-host
 * latency series, a date table and comments, and the constructor then writes them in a fixed
 * order. Only the settings header is written uncompressed; as set up here, two zlib header bytes
 * follow it and everything else passes through a DeflateStream. CollectTraces walks the traces
 * while advancing a shared sample counter. AddHopList creates a host series whenever a new route
 * appears, and AddSamples appends each hop's latency to it. The public static entry point runs the
 * whole build while holding a lock on the entity table.
 */
using MagHubShared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Utils;
using Seldevel.Model;

namespace CoreLib
{
    public class StubConverter
    {
        ContextSettings settings;
        DeploymentTree exportInfo;
        uint headerCrc;
        /// <summary>
        /// One entry per distinct route, in the order the routes are met.
        /// </summary>
        List<StubResolver> handLists;
        /// <summary>
        /// Stays null when there are no traces, and then the date block is left out of the output.
        /// </summary>
        double[] dateArray;
        /// <summary>
        /// Host series indexed by the ints stored in each hop list's HostIndexes.
        /// </summary>
        List<FileStream> hosts;
        List<BuilderDesigner> comments;


        /// <summary>
        /// All of the work happens here. Data is collected first, because the counts written near
        /// the start of the body depend on it.
        /// </summary>
        StubConverter(ViewInvoker removeOpt, Stream ms, string hash, Pp2Platform os, string osName, string osBuild, int extractTo,
            ContextHelper beginAt = null)
        {
            // A null or empty hash gives 0; otherwise the value is computed from the hash's UTF-8
            // bytes.
            headerCrc = string.IsNullOrEmpty(hash) ? 0 : BuilderCollection.UpdateOutline(Encoding.UTF8.GetBytes(hash));

            InitializeSettings(removeOpt.Entities);
            InitializeExportInfo(removeOpt.Entities, removeOpt.Hosts, os, osName, osBuild);
            CollectData(removeOpt, extractTo, beginAt);

            // leaveOpen is true, so disposing the writers leaves the caller's stream open.
            BinaryWriter bin = new BinaryWriter(ms, Encoding.UTF8, true);

            this.settings.UpdateOutline(bin);

            Stream originalDeflateStream = null;
            if (this.settings.IsCompressed)
            {
                // The header writer is flushed and disposed before it is replaced, so these bytes
                // reach ms ahead of any deflated output.
                bin.Write(new byte[2] {0x78, 0x9c});
                bin.Flush();
                bin.Dispose();
                originalDeflateStream = new System.IO.Compression.DeflateStream(ms, System.IO.Compression.CompressionMode.Compress, true);
                bin = new BinaryWriter(originalDeflateStream, Encoding.UTF8, true);
            }

            exportInfo.UpdateOutline(bin);

            // From here on, everything lands in the compressed body whenever compression is on.
            bin.Write(headerCrc);

            bin.Write(hosts.Count);
            bin.Write(handLists.Count);

            foreach (StubResolver ch in handLists)
            {
                bin.Write(ch.HopCount);
                bin.Write(ch.SampleStart);
                bin.Write(ch.SampleEnd);

                // Each host index is an int, 4 bytes, and HostIndexes was sized from the same hop
                // count, so the copy covers the whole array.
                byte[] hostBytes = new byte[ch.HopCount*4];
                Buffer.BlockCopy(ch.HostIndexes.ToArray(), 0, hostBytes, 0, hostBytes.Length);
                bin.Write(hostBytes);
            }

            if (dateArray != null)
            {
                // The value written is one less than the number of doubles that follow.
                bin.Write(dateArray.Length - 1);
                byte[] dtBytes = new byte[dateArray.Length * 8];
                Buffer.BlockCopy(dateArray, 0, dtBytes, 0, dtBytes.Length);
                bin.Write(dtBytes);
            }

            foreach (FileStream data in hosts)
            {
                ComponentToken.RegisterPackage(bin, data.IPAddress);
                ComponentToken.RegisterPackage(bin, data.HostName);
                ComponentToken.RegisterPackage(bin, data.UniqueID);
                bin.Write(data.SampleCount);
                bin.Write(data.StartOffset);

                // SampleCount equals Latencies.Count, so this copies the whole list as 2-byte
                // shorts. The fraction block below relies on LatencyFractions being padded to the
                // same length.
                byte[] latencyBytes = new byte[data.SampleCount * 2];
                Buffer.BlockCopy(data.Latencies.ToArray(), 0, latencyBytes, 0, latencyBytes.Length);
                bin.Write(latencyBytes);
            }

            bin.Write(comments.Count);

            foreach (BuilderDesigner comment in comments)
            {
                ComponentToken.RegisterPackage(bin, comment.Comment);
                bin.Write(comment.SampleNum);
                bin.Write(comment.HostNum);
            }


            // Fractions come after the comments, in the same host order and with the same per-host
            // lengths.
            foreach (FileStream data in hosts)
            {
                byte[] latencyBytes = new byte[data.SampleCount * 2];
                Buffer.BlockCopy(data.LatencyFractions.ToArray(), 0, latencyBytes, 0, latencyBytes.Length);
                bin.Write(latencyBytes);
            }

            // The writer is disposed before the deflate stream, and disposing the deflate stream
            // writes its final block.
            bin.Flush();
            bin.Dispose();
            if (originalDeflateStream != null)
                originalDeflateStream.Dispose();
        }

        public static void NavigateCondition(ViewInvoker removeOpt, Stream ms, string hash, Pp2Platform os, string osName, string osBuild, int extractTo, ContextHelper beginAt = null)
        {
            // Construction holds this monitor for its whole run, so other code that locks the same
            // entity table waits until the export ends.
            lock (removeOpt.Entities)
            {
                new StubConverter(removeOpt, ms, hash, os, osName, osBuild, extractTo, beginAt);
            }
        }

        void InitializeSettings(OptionsTable options)
        {
            // decimal(410, 0, 0, false, 2) is 4.10; IsCompressed set to true makes the constructor
            // take the deflate branch.
            settings = new ContextSettings
            {
                FileId = 0xff,
                HeaderString = StubToken.NavigateCondition(64699),
                FileVersion = new decimal(410, 0, 0, false, 2),
                IsCompressed = true
            };
        }

        /// <summary>
        /// Captures the target host, the platform strings and the local time zone at the moment of
        /// saving.
        /// </summary>
        void InitializeExportInfo(OptionsTable removeOpt, Hosts initView, Pp2Platform os, string osName, string osBuild)
        {
            DateTime now = DateTime.Now;

            // TimeOffset uses GetUtcOffset(now), which includes daylight saving, whereas the
            // TimeZone text is built from BaseUtcOffset, which excludes it; the version is decimal
            // 1.00.
            exportInfo = new DeploymentTree
            {
                Version = new decimal(100, 0, 0, false, 2),
                Platform = os,
                OS = osName,
                Build = osBuild,
                OriginalTarget = initView.TargetHost.AliasName,
                TargetIP = initView.TargetHost.IPAddress.ToString(),
                TargetName = initView.TargetHost.HostName,
                TimeZone = VectorContext.NavigateCondition(StubToken.NavigateCondition(65219),
                    System.TimeZoneInfo.Local.BaseUtcOffset.TotalHours.ToString()
                        .Replace(StubToken.NavigateCondition(752), StubToken.NavigateCondition(3613))),
                TimeOffset = (short)System.TimeZoneInfo.Local.GetUtcOffset(now).TotalMinutes,
                TimeOfSave = ComponentToken.UpdateOutline(DateTime.UtcNow),
                LatencyFractions = true,
            };
        }


        /// <summary>
        /// When the helper check is true, a fixed token replaces the address text; the caller then
        /// also blanks the host name.
        /// </summary>
        string FormatAddress(IPAddress address)
        {
            return Utils.ComponentFactoryBitmapScope.NavigateCondition(address) ? StubToken.NavigateCondition(3670) : address.ToString();
        }


        void CollectData(ViewInvoker removeOpt, int extractTo, ContextHelper beginAt = null)
        {
            comments = new List<BuilderDesigner>();
            hosts = new List<FileStream>();
            handLists = new List<StubResolver>();
            IEnumerable<DirectoryHelper> traces;

            // With a starting point, only the last extractTo traces are kept when more come back.
            // For example, 10 traces with extractTo 4 skip 6.
            if (beginAt != null)
            {
                traces = removeOpt.GetSamples(beginAt, extractTo);

                if (extractTo > 0)
                {
                    if (traces.Count() > extractTo)
                        traces = traces.Skip(traces.Count() - extractTo);
                }
            }
            else
            {
                traces = removeOpt.GetSamples(extractTo);
            }

            if (traces.Any())
            {
                // CollectTraces stores one date per complete trace, plus an extra date for each
                // start trace and for the first trace. Example: 5 traces, 2 of them start traces,
                // and a first trace that is not one gives 5 + 2 + 1 = 8.
                int linkCount =
                    traces.Count() + traces.Count(x => x.IsStartTrace);

                if (!traces.First().IsStartTrace)
                    linkCount++;

                dateArray = new double[linkCount];

                CollectTraces(removeOpt, traces);
                CollectComments(removeOpt);
            }
        }

        void CollectComments(ViewInvoker removeOpt)
        {
            foreach (TreeNodeDictionary comment in removeOpt.Entities.Comments.FindAll(x => !x.Deleted))
            {
                BuilderDesigner com = new BuilderDesigner();

                // Negative results are bitwise complemented into an index, so -4 becomes 3.
                // HostNum keeps its default of -1.
                int target = removeOpt.Entities.SampleSets.GenerateStub(comment.Date);

                if (target < 0)
                    target = ~target;
                com.SampleNum = target;

                com.Comment = comment.Contents;
                comments.Add(com);
            }
        }

        private void CollectTraces(ViewInvoker initView, IEnumerable<DirectoryHelper> traces)
        {
            // Shared by every route, so a host key seen on an earlier route reuses its existing
            // series.
            Dictionary<string, int> addressIndexes = new Dictionary<string, int>(initView.Hosts.Count);

            DirectoryHelper lastTrace = null;
            StubResolver handList = null;

            int iSample = 0;
            int iDate = 0;

            foreach (DirectoryHelper trace in traces)
            {
                if (trace.IsComplete)
                {
                    // A new hop list begins only when the route object changes by reference; equal
                    // but distinct route objects still start a new list.
                    if (lastTrace == null || !ReferenceEquals(trace.NavigateCondition, lastTrace.NavigateCondition))
                    {
                        ushort hopNum = trace.NavigateCondition.Hosts.LastHopNumber;
                        handList = new StubResolver
                        {
                            SampleStart = iSample,
                            HopCount = trace.NavigateCondition.Hosts.LastHopNumber,
                            HostIndexes = new int[hopNum],
                        };
                        handLists.Add(handList);

                        AddHopList(initView, trace, iSample, addressIndexes, initView.Entities, handList, hopNum);
                    }

                    // Start traces, and the first trace, also record a date derived from the trace
                    // time and interval. When samples already exist, one sample index is skipped
                    // so that AddSamples can place a Skipped marker there.
                    if (trace.IsStartTrace || iDate == 0)
                    {
                        dateArray[iDate] = ComponentToken.UpdateOutline(PartitionEditor.NavigateCondition(trace.TraceDatime, trace.TraceInterval));
                        iDate++;

                        if (iSample != 0)
                        {
                            iSample++;
                        }
                    }


                    // This equals the index that iSample reaches after the increment below, which
                    // is also the index passed to AddSamples.
                    handList.SampleEnd = iSample + 1;
                    dateArray[iDate] = ComponentToken.UpdateOutline(trace.TraceDatime);
                    iDate++;
                    iSample++;

                    AddSamples(trace, iSample, addressIndexes, initView.Entities, initView.Hosts);

                    lastTrace = trace;
                }
            }
        }

        /// <summary>
        /// Fills every hop slot from 1 to tonesCount; hops the route lacks map to the shared empty
        /// host.
        /// </summary>
        private void AddHopList(ViewInvoker removeOpt, DirectoryHelper trace, int sampleIndex,
            Dictionary<string, int> addressIndexes, OptionsTable options, StubResolver handList, ushort tonesCount)
        {
            Dictionary<ReferenceContext, int> addressIndex = new Dictionary<ReferenceContext, int>();
            for (int i = 0; i < tonesCount; i++)
            {
                string subKey = string.Empty;
                ReferenceContext address;
                if (!trace.NavigateCondition.Hosts.TryGetHost((ushort)(i + 1), out address))
                {
                    address = removeOpt.Hosts.EmptyHost;
                }

                // Counts repeats of an address within this route, so a host at two hops gets two
                // keys, occurrence 1 and occurrence 2, and therefore two series.
                int currValue = 0;
                if (addressIndex.TryGetValue(address, out currValue))
                {
                    currValue++;
                }
                else
                {
                    currValue = 1;
                }
                addressIndex[address] = currValue;
                subKey = AspectCollection.NavigateCondition(address.HostID, StubToken.NavigateCondition(3681), currValue);


                int addIndex;
                if (!addressIndexes.TryGetValue(subKey, out addIndex))
                {
                    string uniqueID = DockingPaneList.NavigateCondition(StubToken.NavigateCondition(65226),
                        BitConverter.ToString(BitConverter.GetBytes(address.HostID)).Replace(StubToken.NavigateCondition(3670), string.Empty),
                        StubToken.NavigateCondition(3670),
                        BitConverter.ToString(BitConverter.GetBytes(removeOpt.GetHashCode())).Replace(StubToken.NavigateCondition(3670), string.Empty));

                    // A new series takes the next position in hosts and starts at the current
                    // sample index; its lists' capacity is only a size hint.
                    addIndex = hosts.Count;
                    addressIndexes.Add(subKey, addIndex);

                    FileStream data = new FileStream
                    {
                        IPAddress = FormatAddress(address.IPAddress),
                        HostName = Utils.ComponentFactoryBitmapScope.NavigateCondition(address.IPAddress)
                            ? string.Empty
                            : address.PreferredName,
                        UniqueID = uniqueID,
                        StartOffset = sampleIndex,
                        Latencies = new List<short>(sampleIndex),
                        LatencyFractions = new List<short>(sampleIndex),
                    };

                    hosts.Add(data);
                }

                handList.HostIndexes[i] = addIndex;
            }
        }

        /// <summary>
        /// Appends one value per hop of the trace at sampleIndex, padding earlier gaps with the
        /// fill value.
        /// </summary>
        private void AddSamples(DirectoryHelper trace, int sampleIndex,
            Dictionary<string, int> addressIndexes, OptionsTable options, Hosts maps)
        {
            Dictionary<ReferenceContext, int> addressIndex = new Dictionary<ReferenceContext, int>();


            foreach (KeyValuePair<ushort, ReferenceContext> kvp in trace.NavigateCondition.Hosts)
            {
                ushort hopNum = kvp.Key;
                ReferenceContext address = kvp.Value;
                string subKey = string.Empty;

                int currValue = 0;
                if (addressIndex.TryGetValue(address, out currValue))
                {
                    currValue++;
                }
                else
                {
                    currValue = 1;
                }
                addressIndex[address] = currValue;

                // The same key recipe as AddHopList; the indexer below throws if the key was never
                // added to addressIndexes.
                subKey = AspectCollection.NavigateCondition(address.HostID, StubToken.NavigateCondition(3681), currValue);

                float hopLatency;
                if (!trace.HostLatencies.TryGetValue(hopNum, out hopLatency))
                {
                    hopLatency = LatencyValue.NotMeasured;
                }

                FileStream fData = hosts[addressIndexes[subKey]];

                // A host that already reaches this index got a value from an earlier hop. That is
                // an error unless it is the shared empty host, whose repeat is skipped.
                if (fData.SampleCount + fData.StartOffset >= sampleIndex)
                {
                    if (!ReferenceEquals(address, maps.EmptyHost))
                        throw new MenuInfo(StubToken.NavigateCondition(65235));
                    else
                        continue;
                }

                // Pads to sampleIndex - 2, then puts a Skipped marker in the gap slot. Example:
                // with 5 samples, a start trace moves iSample to 7, so slot 5 holds Skipped and
                // slot 6 holds the sample.
                if (trace.IsStartTrace && sampleIndex > 2)
                {
                    fData.NavigateCondition(sampleIndex - 2, ComponentToken.OutlineSettings.childUserData);
                    fData.Latencies.Add(
                        ComponentToken.ExtractTemplate(LatencyValue.Skipped));

                    // NavigateCondition pads only Latencies, so fractions are zero-filled here to
                    // keep both lists the same length.
                    while (fData.LatencyFractions.Count < fData.Latencies.Count)
                    {
                        fData.LatencyFractions.Add(0);
                    }

                    fData.SampleCount++;
                }
                else
                {
                    fData.NavigateCondition(sampleIndex - 1, ComponentToken.OutlineSettings.childUserData);
                    while (fData.LatencyFractions.Count < fData.Latencies.Count)
                    {
                        fData.LatencyFractions.Add(0);
                    }
                }


                short preLatency = ComponentToken.ExtractTemplate(hopLatency);
                fData.Latencies.Add(preLatency);

                // The fraction keeps the part after preLatency in ten-thousandths. For 12.25 with
                // a preLatency of 12, it stores 2500.
                if (preLatency > 0)
                {
                    short microTicks = (short)((hopLatency - preLatency) * 10000f);

                    fData.LatencyFractions.Add(microTicks);
                }
                else 
                    fData.LatencyFractions.Add(0);

                fData.SampleCount++;
            }
        }
    }
}
