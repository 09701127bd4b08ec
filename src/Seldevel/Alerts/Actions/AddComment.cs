using System;
using CoreLib;
using System.IO;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json.Linq;
using Seldevel.Common;
using Seldevel.Model;
using Seldevel.Settings;
using Seldevel.Controller;

namespace Seldevel.Alerts.Actions
{
    public class AddComment : AlertAction
    {
        public AddComment()
        {
        }

        /// <summary>
        /// TypeID *must* correspond to the strings used in the UI's load/save routines for alerts.
        /// Was historically used as a descriminator for derivatives vs. serialization classnames, 
        /// but we now rely on strongly defined reflected types
        /// </summary>
        public override string TypeID
        {
            get { return "AddComment"; }
        }

        public override string TypeName
        {
            get { return "Add Comment"; }
        }

        [Setting()]
        public string Comment { get; set; }

        [Setting("This is a test comment", notMaxiOnly:true)]
        public string TestComment { get; set; }

        /// <summary>
        /// Async 'Start' code
        /// </summary>
        protected override void PerformStart()
        {
        }

        /// <summary>
        /// Async trigger behavior
        /// </summary>
        public override void PerformAction(AlertEvaluationState state, bool didChange, ITraceEventArgs traceEventArgs)
        {
            AddCommentToTimegraph();
        }

        /// <summary>
        /// Provides test trigger behavior
        /// </summary>
        /// <returns>
        /// null if success;
        /// message describing error if error occurred
        /// </returns>
        public override string PerformTestAlert()
        {
            // Uses TestComment rather than Comment, so a test posts the sample text even while no
            // real comment has been set.
            try
            {
                var newComment = this.Collector.UpdateComment(new TreeNodeDictionary(DateTime.UtcNow,
                    TestComment), CommentAction.Create);

            }
            catch (Exception ex)
            {
                // Unwraps only CommentNotAllowedException layers, so the user sees the underlying
                // reason rather than the wrapper message.
                while (ex is CommentNotAllowedException && ex.InnerException != null)
                    ex = ex.InnerException;

                // Returns the message instead of throwing, matching the null-on-success contract
                // for test alerts.
                return ex.Message;
            }

            return null;
        }

        /// <summary>
        /// Async 'Stop' code
        /// </summary>
        protected override void PerformStop()
        {
        }


        /// <summary>
        /// Comments are stamped with UTC now, not with the trace time of the triggering sample.
        /// </summary>
        public void AddCommentToTimegraph()
        {
            var newComment = this.Collector.UpdateComment(new TreeNodeDictionary(DateTime.UtcNow,
                Comment), CommentAction.Create);
        }
    }
}
