/*
 * Decides whether enough of a host's most recent latency samples were over a threshold. Each new
 * sample first loads more history when too few sample sets are held. It then counts backward from
 * the last sample set until SamplesToExamine samples have been checked, and fails when at least
 * SamplesOver of them were above OverMS.
 */
using System;
using CoreLib;
using System.Linq;
using Newtonsoft.Json;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts.Conditions
{
    /// <summary>
    /// Sample Count: Specifies the number of samples to look at and whats the latency threshold and number samples that should be over this latency over these sample count for this condition to trigger.
    /// </summary>
    /// <seealso cref="Seldevel.Alerts.AlertCondition" />
    public class LatencySampleCountCondition : AlertCondition
    {
        public LatencySampleCountCondition()
        {
        }

        public override string TypeID => "B869D69F-5AB3-414E-9295-74008C0F3EEB";
        public override string TypeName => "Latency Sample Count";

        [Setting(10)]
        public int SamplesToExamine
        {
            get;
            set;
        }

        [Setting(5)]
        public int SamplesOver
        {
            get;
            set;
        }

        [Setting(100f)]
        public float OverMS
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
                var startTime = Collector.GetDataTemporals().Start;
                var endTime = DateTime.UtcNow;

                // More history is loaded only when fewer than SamplesToExamine sets are held and
                // the data start is no later than Entities.NavigateCondition; the load spans five
                // minutes before that point up to now.
                if (Collector.Entities.SampleSets.Count < SamplesToExamine)
                {
                    if (startTime <= Collector.Entities.NavigateCondition)
                    {
                        Collector.EnsureSampleRangeLoaded(Collector.Entities.NavigateCondition.Subtract(TimeSpan.FromMinutes(5)), endTime, SamplesToExamine);
                    }
                }

                var samplesChecked = 0;
                var samplesOver = 0;

                // TakeWhile is lazy, so Count() is what runs the predicate and fills both
                // counters; the walk stops right after the SamplesToExamine-th checked sample has
                // been counted.
                var sampleCount = Collector.Entities.SampleSets.Reverse()
                    .TakeWhile(s =>
                    {
                        var sampleValue = s.Value.AllocateSolution(Host);

                        // Values of -1 or below are not counted as checked and do not use up the
                        // budget, while NaN counts as both checked and over.
                        if (sampleValue > -1 || float.IsNaN(sampleValue))
                            samplesChecked += 1;
                        if (sampleValue > OverMS || float.IsNaN(sampleValue))
                            samplesOver += 1;

                        return samplesChecked < SamplesToExamine;

                    }).Count();

                // With the defaults, 5 over out of 10 checked fails, since 5 is not less than 5,
                // while 4 passes.
                CurrentConditionState = samplesOver < SamplesOver
                    ? AlertEvaluationState.Passed
                    : AlertEvaluationState.Failed;
            }
        }
    }
}
