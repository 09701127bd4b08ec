using System;
using CoreLib;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json.Linq;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts.Actions
{
    public class RouteAdjustment : AlertAction
    {
        public RouteAdjustment()
        {
        }

        private string CommentContent
        {
            get
            {
                // The note describes the route mode just applied: TraceFullRoute true means traces
                // start at the beginning of the route again.
                if (!TraceFullRoute)
                    return "Ended trace on final hop";
                else
                    return "Ended trace at beginning of route";
            }
        }

        /// <summary>
        /// TypeID *must* correspond to the strings used in the UI's load/save routines for alerts.
        /// Was historically used as a descriminator for derivatives vs. serialization classnames, 
        /// but we now rely on strongly defined reflected types
        /// </summary>
        public override string TypeID
        {
            get { return "TraceEffect"; }
        }

        public override string TypeName
        {
            get { return "Trace Effect"; }
        }

        [Setting("true", notMaxiOnly: true)]
        public bool TraceFullRoute { get; set; }

        public override void PerformAction(AlertEvaluationState state, bool didChange, ITraceEventArgs traceEventArgs)
        {
            // The comment is stamped with the triggering trace time in UTC, not with the current
            // time.
            ToggleTraceFinalHop(traceEventArgs.TraceDate.ToUniversalTime());
        }


        protected override void PerformStop()
        {
        }

        protected override void PerformStart()
        {
        }

        public override string PerformTestAlert()
        {
            ToggleTraceFinalHop(DateTime.UtcNow);
            // Returns an empty string, not null, on success.
            return string.Empty;
        }

        private void ToggleTraceFinalHop(DateTime timestamp)
        {
            Collector.AdjustRoute(TraceFullRoute, new TreeNodeDictionary(timestamp,
                "Note: " + CommentContent));
        }
    }
}
