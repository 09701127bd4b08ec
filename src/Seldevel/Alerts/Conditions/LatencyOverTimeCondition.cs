/*
 * Decides whether a host's latency stayed over a threshold for too much of a recent window. On
 * each new sample it walks back through the loaded sample sets within the last SecondsToExamine
 * seconds and adds up how long latency was above OverMS. The condition fails when that total
 * exceeds PercentOver percent of the window.
 */
using System;
using CoreLib;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts.Conditions
{
    /// <summary>
    /// Latency Over Time: Specifies a threshold of time in milliseconds and a threshold of seconds.  This alert will trigger if the latency of the route goes over the number of milliseconds for the given time period in seconds.
    /// </summary>
    /// <seealso cref="Seldevel.Alerts.AlertCondition" />
    public class LatencyOverTimeCondition : AlertCondition
    {
        public LatencyOverTimeCondition()
        {
        }

        public override string TypeID => "3006DC98-FCF2-49B0-8C4E-3F942852F221";
        public override string TypeName => "Latency Stats";

        [Setting(600)]
        public double SecondsToExamine
        {
            get;
            set;
        }

        [Setting(250)]
        public float OverMS
        {
            get;
            set;
        }

        [Setting(5)]
        public float PercentOver
        {
            get;
            set;
        }

        protected override void PerformStart()
        {
        }

        protected override void PerformStop()
        {
        }

        public override void NewSample(Single sample, DateTime timeStamp)
        {
            lock (Collector.Entities)
            {
                var performanceBatch = TimeSpan.FromSeconds(SecondsToExamine);
                var endTime = timeStamp;
                var startTime = endTime.Subtract(performanceBatch);
                Collector.EnsureSampleRangeLoaded(startTime, endTime, 2);

                var overMSDuration = TimeSpan.Zero;
                // Walks from the newest sample set to the oldest by index, so the first one older
                // than startTime ends the scan.
                for (var x = Collector.Entities.SampleSets.Count - 1; x >= 0; x--)
                {
                    var sampleSet = Collector.Entities.SampleSets.ShowStore[x];

                    if (sampleSet.TraceDatime < startTime) // only include measurements that are inside our performance stats range
                        break;

                    var latency = sampleSet.AllocateSolution(Host);
                    // A NaN latency counts as over the threshold, just like a value above OverMS;
                    // every other sample adds nothing.
                    if (!(latency > OverMS || float.IsNaN(latency)))
                    {
                        continue;
                    }

                    // An over-threshold sample is charged the gap since the previous sample set;
                    // at a trace start or index 0 there is no usable predecessor, so TraceInterval
                    // is used.
                    var lastSampleTimeInThrottle = TimeSpan.Zero;
                    if (sampleSet.IsStartTrace || x == 0)
                    {
                        lastSampleTimeInThrottle = sampleSet.TraceInterval;
                    }
                    else
                    {
                        lastSampleTimeInThrottle = sampleSet.TraceDatime - Collector.Entities.SampleSets.ShowStore[x - 1].TraceDatime;
                    }

                    var amountOverstartTime = sampleSet.TraceDatime - startTime;

                    // Clipping keeps time before startTime out of the total: a sample 3 seconds
                    // after startTime with a 10 second gap adds only 3 seconds.
                    if (lastSampleTimeInThrottle > amountOverstartTime)
                        lastSampleTimeInThrottle = amountOverstartTime;

                    if (lastSampleTimeInThrottle > TimeSpan.Zero)
                    {
                        overMSDuration = overMSDuration + lastSampleTimeInThrottle;
                    }
                }

                // With the defaults of 600 seconds and 5 percent the threshold is 30 seconds, so
                // four over-threshold samples 10 seconds apart (40 seconds) fail, while three (30
                // seconds) pass, because the comparison is strictly greater.
                var alertThreshold = TimeSpan.FromMilliseconds(performanceBatch.TotalMilliseconds * (PercentOver / 100.0d));

                CurrentConditionState = overMSDuration > alertThreshold
                    ? AlertEvaluationState.Failed
                    : AlertEvaluationState.Passed;
            }
        }
    }
}
