/*
 * Decides whether a host's computed quality score sits below the MOS setting for too much of a
 * recent window. Each new sample stores the host's trace stats for the last SecondsToExamine
 * seconds in Stats and turns them into a score by running configured scripts. It then sums the
 * time attributed to the sample sets in the window while the score is below MOS, and fails past
 * PercentOver percent of the window. Average, Jitter and the packet counts read Stats, giving NaN
 * or 0 when it is unset.
 */
using System;
using CoreLib;
using System.Linq;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts.Conditions
{
    public class MOSCondition : AlertCondition
    {
        public MOSCondition()
        {
        }

        public override string TypeID => "FE1DA3CB-3C30-4E48-B2B9-75CEC16CC013";
        public override string TypeName => "Mean Opinion Score";

        [Setting(4.0)]
        public float MOS
        {
            get;
            set;
        }

        [Setting(3600)]
        public double SecondsToExamine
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

        public float Average
        {
            get
            {
                var stats = Stats;
                if (stats == null)
                    return float.NaN;

                return stats.StatDefs.Average[Stats, float.NaN];
            }
        }

        public float Jitter
        {
            get
            {
                var stats = Stats;
                return stats?.StatDefs.Jitter[Stats, float.NaN] ?? float.NaN;
            }
        }

        public double TotalPacketCount
        {
            get
            {
                var stats = Stats;
                return stats?.StatDefs.TotalPacketCount[Stats, 0] ?? 0;
            }
        }

        public double LostPacketCount
        {
            get
            {
                var stats = Stats;
                return stats?.StatDefs.LostPacketCount[Stats, 0] ?? 0;
            }

        }

        public string[] StatsNeeded { get; set; }

        public IRouteHostStat Stats { get; set; }

        protected override void PerformStart()
        {
        }

        protected override void PerformStop()
        {
        }

        public override void NewSample(Single sample, DateTime timeStamp)
        {
            var performanceBatch = TimeSpan.FromSeconds(SecondsToExamine);
            var endTime = timeStamp;
            var startTime = endTime.Subtract(performanceBatch);
            // FirstOrDefault leaves Stats null when the returned stats hold no entry for this
            // host.
            Stats = Collector.GetTraceStats(startTime, endTime, new int[] { Host.HostID }).Stats.Where(s => s.HostID == Host.HostID).FirstOrDefault();
            lock (Collector.Entities)
            {
                // The score is computed once per call, so the test in the loop turns out the same
                // for every sample: either every sample set in the window adds its interval or
                // none does.
                var keepAlive = CalculateValue(Stats);

                Collector.EnsureSampleRangeLoaded(startTime, endTime, 2);

                var overMSDuration = TimeSpan.Zero;
                for (var x = Collector.Entities.SampleSets.Count - 1; x >= 0; x--)
                {
                    var sampleSet = Collector.Entities.SampleSets.ShowStore[x];

                    if (sampleSet.TraceDatime < startTime) // only include measurements that are inside our performance stats range
                        break;

                    if (MOS > keepAlive)
                    {
                        var lastSampleTimeInThrottle = TimeSpan.Zero;
                        // The interval is the gap since the previous sample set, or TraceInterval
                        // at a trace start or index 0, clipped below so that no time before
                        // startTime counts.
                        if (sampleSet.IsStartTrace || x == 0)
                        {
                            lastSampleTimeInThrottle = sampleSet.TraceInterval;
                        }
                        else
                        {
                            lastSampleTimeInThrottle = sampleSet.TraceDatime - Collector.Entities.SampleSets.ShowStore[x - 1].TraceDatime;
                        }

                        var amountOverstartTime = sampleSet.TraceDatime - startTime;

                        if (lastSampleTimeInThrottle > amountOverstartTime)
                            lastSampleTimeInThrottle = amountOverstartTime;

                        if (lastSampleTimeInThrottle > TimeSpan.Zero)
                        {
                            overMSDuration = overMSDuration + lastSampleTimeInThrottle;
                        }
                    }
                }

                // With the defaults of 3600 seconds and 5 percent the threshold is 180 seconds,
                // and the total must be strictly greater to fail.
                var alertThreshold = TimeSpan.FromMilliseconds(performanceBatch.TotalMilliseconds * (PercentOver / 100.0d));

                CurrentConditionState = overMSDuration > alertThreshold
                    ? AlertEvaluationState.Failed
                    : AlertEvaluationState.Passed;
            }
        }

        /// <summary>
        /// Runs every script in OptionsInfo.Functions through Engine so that its definitions are in
        /// place, and takes StatsNeeded from each script's stats setting, a later script replacing
        /// an earlier one's list. It then binds each needed stat as a script value under its own
        /// name and calls the script function CalculateValue.
        /// </summary>
        public double CalculateValue(IRouteHostStat stats)
        {
            foreach (FunctionTable script in OptionsInfo.Functions)
            {
                Engine.Execute(script.Settings.Value<string>("javascript"));
                StatsNeeded = script.Settings["stats"].Values<string>().ToArray();
            }

            // Binding the values and invoking under one lock on Engine keeps other code that also
            // locks Engine from interleaving between SetValue and Invoke.
            lock (Engine)
            {
                foreach (var stat in StatsNeeded)
                {
                    var statDef = stats.StatDefs[stat];
                    object value = stats[statDef];
                    Engine.SetValue(stat ?? "", value);
                }

                var calculatedValue = Engine.Invoke("CalculateValue", new object[] { new DatabaseFactory() });

                // An object result that carries the DefaultFunctions.Exception property counts as
                // a script failure and yields 0; a number is returned as is, a string goes through
                // double.Parse, and anything else throws.
                if (!(calculatedValue.IsObject() && calculatedValue.AsObject().HasOwnProperty(DefaultFunctions.Exception)))
                {
                    if (calculatedValue.IsNumber())
                        return calculatedValue.AsNumber();
                    else if (calculatedValue.IsString())
                        return double.Parse(calculatedValue.AsString());
                    else
                        throw new Exception("CalculateValue must return a number");
                }
                else
                    return 0;
            }
        }
    }
}
