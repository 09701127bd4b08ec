/*
 * Builds period-sized latency buckets for one hop of the loaded samples. It also computes a bit
 * mask of the hop positions at which two routes differ. NavigateCondition holds the traceData lock
 * for the whole computation. It loads the range, finds and widens the covering sample indexes,
 * then folds samples from newest to oldest into DeviceAttribute buckets. When currentPath is set,
 * it first records the latency change between consecutive samples and later averages those changes
 * into each bucket's Jitter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seldevel.Model;
using Utils;
using System.Collections;

namespace CoreLib
{
    public static class PaneManager
    {
        public static IDataPointBuckets NavigateCondition(ViewInvoker loader, OptionsTable traceData, int hopNumber, DateTime rangeStart, DateTime rangeEnd, long period, bool currentPath)
        {
            // The loader gets 16 when jitter is computed, the same look-back used for startEnd and
            // for the jitter window; otherwise it gets 2.
            int num = currentPath ? 16 : 2;

            lock (traceData)
            {
                loader.EnsureSampleRangeLoaded(rangeStart, rangeEnd, num, -1);
                if(traceData.SampleSets.Count == 0)
                {
                    return new QueueFactory();
                }

                var timeDiff = (rangeEnd - rangeStart);
                // The capacity is the number of period-sized buckets in the range, in ticks. For
                // example, 600,000,000 ticks at a period of 10,000,000 reserves 60.
                var workingTypes = new List<IDataPointBucket>((int)(timeDiff.Ticks / period));

                // A negative result is treated as the complement of an insertion point, as with
                // List.BinarySearch. The code recovers that point and steps back one, so an
                // insertion point of 5 becomes index 4.
                int indexStart = traceData.SampleSets.GenerateStub(rangeStart);
                if (indexStart < 0)
                {
                    indexStart = ~indexStart;
                    if (indexStart > 0) { indexStart--; }
                }

                // The end index is found the same way and then moved forward past any following
                // samples still earlier than rangeEnd.
                int indexEnd = traceData.SampleSets.GenerateStub(rangeEnd);
                if (indexEnd < 0)
                {
                    indexEnd = ~indexEnd;
                    if (indexEnd > 0) { indexEnd--; }
                }
                while (indexEnd + 1 < traceData.SampleSets.Count && traceData.SampleSets.SearchPane[indexEnd + 1] < rangeEnd) indexEnd++;

                // Takes in the sample just before indexStart and every earlier one whose
                // SolutionManagerBitmapScope.UpdateOutline value is the same, so that bucket is
                // complete. The block after this one does the same past indexEnd.
                long startTime = -1;
                for (int i = indexStart - 1; i >= 0; i--)
                {
                    var dateTime = SolutionManagerBitmapScope.UpdateOutline(traceData.SampleSets.SearchPane[i], period);
                    var number = dateTime.Ticks;
                    if (startTime == -1) startTime = number;
                    if (startTime != number)
                        break;
                    indexStart = i;
                }

                long endTime = -1;
                for (int i = indexEnd + 1; i < traceData.SampleSets.Count; i++)
                {
                    var dateTime = SolutionManagerBitmapScope.UpdateOutline(traceData.SampleSets.SearchPane[i], period);
                    var number = dateTime.Ticks;
                    if (endTime == -1) endTime = number;
                    if (endTime != number)
                        break;
                    indexEnd = i;
                }

                // Get the range of availabe hosts to draw
                Dictionary<long, ushort> routeHostIds = new Dictionary<long, ushort>();
                // routeHostIds caches, per route ID, the host matched to hopNumber, using 0 for
                // none, and only for routes marked complete. route is the last bucket opened; its
                // Int32.MinValue UnitNumber makes the first sample open a new one.
                DeviceAttribute route = new DeviceAttribute() { UnitNumber = Int32.MinValue };

                float[] latB = FormSettings.captionInstance;
                int startEnd = -1;
                if (currentPath)
                {
                    // The look-back starts up to 16 samples before indexStart, clamped at 0, and
                    // latB gets one slot per sample up to indexEnd. For example, indexStart 10 and
                    // indexEnd 30 give startEnd 0 and 31 slots.
                    startEnd = Math.Max(0, indexStart - 16);
                    latB = ActivatorContext.NavigateCondition(indexEnd - startEnd + 1);

                    // Doing some pre calculating for better performance
                    float latPrev = -1;
                    for(int traceNumber = startEnd; traceNumber <= indexEnd; traceNumber++)
                    {
                        var tempTrace = traceData.SampleSets.ShowStore[traceNumber];
                        ushort routeHostId = 0;
                        if(!routeHostIds.TryGetValue(tempTrace.NavigateCondition.RouteID, out routeHostId))
                        {
                            if(tempTrace.NavigateCondition.AllocateSolution(hopNumber, out routeHostId))
                            {
                                if(tempTrace.NavigateCondition.IsComplete)
                                    routeHostIds.Add(tempTrace.NavigateCondition.RouteID, routeHostId);
                            }
                            else
                            {
                                routeHostId = 0;
                                if(tempTrace.NavigateCondition.IsComplete)
                                    routeHostIds.Add(tempTrace.NavigateCondition.RouteID, routeHostId);
                            }
                        }

                        float lat;
                        if (routeHostId == 0 || !tempTrace.HostLatencies.TryGetValue(routeHostId, out lat)) // routeHostId == 0 -> No host found for hop
                            lat = LatencyValue.NotMeasured;
                        // Each slot holds the absolute change from the previous sample, so 12 then
                        // 15 gives 3. It is NaN for the first sample or when either latency is
                        // negative.
                        float latDelta = Single.NaN;

                        if (lat >= 0 && latPrev >= 0)
                            latDelta = Math.Abs(lat - latPrev);
                        latPrev = lat;

                        latB[traceNumber - startEnd] = latDelta;
                    }
                }

                // The walk runs from newest to oldest. A bucket therefore gets SampleSetIndexEnd
                // and FirstLatency from its newest sample, and SampleSetIndexStart ends at its
                // oldest.
                for (int traceNumber = indexEnd; traceNumber >= indexStart; traceNumber--)
                {
                    DirectoryHelper tempTrace = traceData.SampleSets.ShowStore[traceNumber];

                    ushort routeHostId;
                    if (!routeHostIds.TryGetValue(tempTrace.NavigateCondition.RouteID, out routeHostId))
                    {
                        if (tempTrace.NavigateCondition.AllocateSolution(hopNumber, out routeHostId))
                        {
                            if (tempTrace.NavigateCondition.IsComplete)
                                routeHostIds.Add(tempTrace.NavigateCondition.RouteID, routeHostId);
                        }
                        else
                        {
                            routeHostId = 0;
                            if (tempTrace.NavigateCondition.IsComplete)
                                routeHostIds.Add(tempTrace.NavigateCondition.RouteID, routeHostId);
                        }
                    }



                    // The bucket number counts periods back from rangeEnd. A sample whose bucket
                    // time lies 3 periods before rangeEnd gets 3.
                    timeDiff = (rangeEnd - SolutionManagerBitmapScope.UpdateOutline(tempTrace.TraceDatime, period));

                    int time = (int)(timeDiff.Ticks / period);
                    
                    float lat;
                    if (routeHostId == 0 || !tempTrace.HostLatencies.TryGetValue(routeHostId, out lat)) // routeHostId == 0 -> No host found for hop
                    {
                        // A sample with no latency for this hop is dropped unless its trace is
                        // complete, in which case it counts as not measured.
                        if (!tempTrace.IsComplete) continue;
                        lat = LatencyValue.NotMeasured;
                    }

                    DeviceAttribute define;
                    // Only the last opened bucket is compared, so samples merge only while their
                    // bucket numbers stay adjacent in the walk.
                    if (time == route.UnitNumber)
                    {
                        define = route;
                    }
                    else
                    {
                        define = new DeviceAttribute()
                        {
                            FirstLatency = lat,
                            IsStartTrace = tempTrace.IsStartTrace,
                            SampleSetIndexEnd = traceNumber,
                            UnitNumber = time,
                        };
                        route = define;
                        workingTypes.Add(define);
                    }

                    define.Period = period;
                    define.RegisterPackage(lat);
                    define.IsStartTrace |= tempTrace.IsStartTrace;
                    define.SampleSetIndexStart = traceNumber;
                }
                if (currentPath)
                {
                    // Each bucket's Jitter averages the non-NaN latB deltas counted back from its
                    // newest sample. The window covers at least 16 entries, or the bucket's index
                    // span if that is larger. Indexes below 0 or outside the bound from
                    // ControlStream.NavigateCondition(latB) are skipped, and no usable delta gives
                    // 0.
                    for (int i = 0; i < workingTypes.Count; i++)
                    {
                        DeviceAttribute datasetEntity = TextFileStack.NavigateCondition(workingTypes[i]);
                        int c = Math.Max(16, datasetEntity.SampleSetIndexEnd - datasetEntity.SampleSetIndexStart);
                        float jitterSum = 0;
                        float countForThisDataset = 0;
                        for (int l = 0; l < c; l++)
                        {
                            int x = datasetEntity.SampleSetIndexEnd - l - startEnd;
                            if (x >= 0 && x < (int)ControlStream.NavigateCondition(latB))
                            {
                                float jitter = latB[x];
                                if (!float.IsNaN(jitter))
                                {
                                    jitterSum += jitter;
                                    countForThisDataset++;
                                }
                            }
                        }
                        if (countForThisDataset != 0)
                            datasetEntity.Jitter = jitterSum / countForThisDataset;
                        else
                            datasetEntity.Jitter = 0;
                    }
                }

                return new QueueFactory(workingTypes);
            }
        }

        /// <summary>
        /// Sets bit i-1 when hop i differs between the routes: every bit if either route is null,
        /// none if both are null or share a route ID. Otherwise a bit is set where host IDs differ
        /// or one route lacks the hop. Routes of 3 and 4 hops differing at hop 3 set bits 2 and 3,
        /// giving 12 on a little-endian machine.
        /// </summary>
        internal static long UpdateOutline(ContextEditor firstRoute, ContextEditor secondRoute)
        {
            int num = Math.Max(firstRoute != null ? firstRoute.Hosts.Count() : 0, secondRoute != null ? secondRoute.Hosts.Count() : 0);
            BitArray result = new BitArray(num);
            if (firstRoute == null || secondRoute == null)
            {
                for (int i = 0; i < num; i++) result[i] = true;
            }
            else if (firstRoute.RouteID != secondRoute.RouteID)
            {
                for (ushort i = 1; i < num + 1; i++)
                {
                    if (i > firstRoute.Hosts.Count() || i > secondRoute.Hosts.Count())
                        result[i - 1] = true;
                    else
                        result[i - 1] = firstRoute.Hosts[i]?.HostID != secondRoute.Hosts[i]?.HostID;
                }
            }

            var array = MenuEditor.NavigateCondition(8);
            result.CopyTo(array, 0);
            return BitConverter.ToInt64(array, 0);
        }
    }
}
