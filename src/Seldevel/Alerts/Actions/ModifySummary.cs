/*
 * Adds or removes the alert's host from the summary named by SummaryID when the alert fires.
 * DoAddOrRemove checks that SummaryID is set, looks the summary up through PingServer, and calls
 * AddHost or RemoveHost depending on AddToSummary. PerformAction shows ModifySummaryException
 * messages through LastPerformResultDescription and passes any other exception to
 * TriggerContextException. PerformTestAlert lets every exception reach its caller.
 */
using Newtonsoft.Json.Linq;
using CoreLib;
using System;
using System.ComponentModel.DataAnnotations;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts.Actions
{
    /// <summary>
    /// Thrown for configuration problems, an unset or unknown summary, whose messages are meant to
    /// be shown to the user as the result description.
    /// </summary>
    public class ModifySummaryException : Exception
    {
        public ModifySummaryException()
        {
        }

        public ModifySummaryException(string message)
            : base(message)
        {
        }

        public ModifySummaryException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public class ModifySummary : AlertAction
    {
        public ModifySummary()
        {
        }

        /// <summary>
        /// TypeID *must* correspond to the strings used in the UI's load/save routines for alerts.
        /// Was historically used as a descriminator for derivatives vs. serialization classnames, 
        /// but we now rely on strongly defined reflected types
        /// </summary>
        public override string TypeID
        {
            get { return "SummaryInclude"; }
        }

        public override string TypeName
        {
            get { return "Modify Summary"; }
        }

        [Setting("true", notMaxiOnly: true)]
        public bool AddToSummary { get; set; }

        [Setting()]
        public string SummaryID { get; set; }

        public override void PerformAction(AlertEvaluationState state, bool didChange, ITraceEventArgs traceEventArgs)
        {
            // Set before the attempt, and replaced by the exception message only when
            // DoAddOrRemove throws ModifySummaryException.
            LastPerformResultDescription =
                (AddToSummary ? "Added" : "Removed") + " Host to Summary " + SummaryID;

            try
            {
                DoAddOrRemove(Collector.CollectorID, Host.HostID);
            }
            catch (ModifySummaryException summaryEx)
            {
                this.LastPerformResultDescription = summaryEx.Message;
            }
            catch (Exception ex)
            {
                TriggerContextException(ex);
            }
        }

        /// <summary>
        /// A null or empty SummaryID is rejected before the lookup. A lookup that returns null is
        /// also turned into a ModifySummaryException that names the ID.
        /// </summary>
        private void DoAddOrRemove(string collectorID, int hostID)
        {
            if (string.IsNullOrEmpty(this.SummaryID))
                throw new ModifySummaryException("Target Summary not yet set. Please open this Action and set the Summary to modify");

            var summary = this.PingServer.FindSummaryByUniqueID(this.SummaryID);

            // could have been locally deleted...?
            if (summary == null)
                throw new ModifySummaryException(
                    "Target Summary with ID " +
                    this.SummaryID +
                    " was not found on this system. You may have to set and save the Action again if you have deleted it or imported a new set of Summaries.");


            if (this.AddToSummary)
                summary.AddHost(collectorID, hostID);
            else
                summary.RemoveHost(collectorID, hostID);
        }

        /// <summary>
        /// Returns null on success. Configuration errors and other exceptions are not caught here.
        /// </summary>
        public override string PerformTestAlert()
        {
            DoAddOrRemove(Collector.CollectorID, Host.HostID);

            return null;
        }

        protected override void PerformStart()
        {
            // no op
        }

        protected override void PerformStop()
        {
            // no op
        }
    }
}
