using System;
using CoreLib;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.Threading;
using Newtonsoft.Json.Linq;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Settings;
using Seldevel.Licensing;

namespace Seldevel.Alerts.Conditions
{
    /// <summary>
    /// This alert condition is triggered by a timer, based on seconds since an application-defined time
    /// </summary>
    public class TimerCondition : AlertCondition
    {
        public TimerCondition()
        {
        }

        /// <summary>
        /// TypeID *must* correspond to the strings used in the UI's load/save routines for alerts.
        /// Was historically used as a descriminator for derivatives vs. serialization classnames, 
        /// but we now rely on strongly defined reflected types
        /// </summary>
        public override string TypeID
        {
            get { return "Timer"; }
        }

        public override string TypeName
        {
            get { return "Timer"; }
        }

        /// <summary>
        /// Interval in seconds; zero or a negative value makes every sample fire.
        /// </summary>
        [Setting(600, notMaxiOnly: true)]
        public double SecondsBetween { get; set; }

        [Setting()]
        public double StartTime { get; set; }

        /// <summary>
        /// Async 'Start' code
        /// </summary>
        protected override void PerformStart()
        {
        }

        /// <summary>
        /// Async 'Stop' code
        /// </summary>
        protected override void PerformStop()
        {
        }

        /// <summary>
        /// Async Received data from ping collector
        /// </summary>
        public override void NewSample(float sample, DateTime timeStamp)
        {
            // The state is reset on every sample, so it stays true only for the one sample that
            // crossed the interval.
            CurrentConditionState = AlertEvaluationState.Passed;

            // StartTime is milliseconds since DateTime.MinValue, so 0 means "never fired" and the
            // first sample always fires. Example: with SecondsBetween 600 and StartTime at 10:00,
            // a sample at 10:09:59 leaves the condition false and one at 10:10:00 sets it true.
            if ((timeStamp.ToLocalTime() - new DateTime(DateTime.MinValue.Ticks).AddMilliseconds(StartTime).ToLocalTime()).TotalSeconds
                >= SecondsBetween)
            {
                // Always true here because of the reset above; the interval restarts from this
                // sample's timestamp, not from the previous StartTime.
                if (CurrentConditionState == AlertEvaluationState.Passed)
                {
                    StartTime = (timeStamp.Subtract(new DateTime(DateTime.MinValue.Ticks))).TotalMilliseconds;
                    CurrentConditionState = AlertEvaluationState.Failed;
                }
            }
        }
    }
}
