using System;
using System.Threading.Tasks;
using CoreLib;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts.Actions
{
    /// <summary>
    /// Alert action that e-mails the rendered subject and body through the server's e-mail
    /// settings. Firing queues the message; the shared e-mail queue sends it in the background.
    /// </summary>
    public class SendEmail : AlertAction
    {
        private static readonly EmailQueue _emailQueue = new EmailQueue();

        private readonly object _pendingLock = new object();
        private string _pendingSubject;
        private string _pendingBody;
        private string _pendingHtmlBody;

        public SendEmail()
        {
        }

        public override string TypeID => "SendEmail";
        public override string TypeName => "Send Email";

        /// <summary>
        /// Recipients, split by ';' or ','.
        /// </summary>
        [Setting("")]
        public string To { get; set; }

        [Setting("Alert on {{Host.PreferredName}}")]
        public string SubjectTemplate { get; set; }

        [Setting("Alert \"{{AlertName}}\" on {{Host.FullDisplayName}} at {{Now}}.")]
        public string BodyTemplate { get; set; }

        protected override void PerformStart()
        {
        }

        protected override void PerformStop()
        {
            _emailQueue.RemoveEmail(this);
        }

        /// <summary>
        /// Renders the message now, so it tells of the sample that fired, and queues it; a message
        /// still waiting in the queue is replaced by the newer one.
        /// </summary>
        public override void PerformAction(AlertEvaluationState state, bool didChange, ITraceEventArgs traceEventArgs)
        {
            var dataSource = CreateDefaultTemplateDataSource();
            var htmlSource = EmailAlertTemplateDataSource.Create(dataSource, this.Alert.Condition.GetConfig());
            lock (_pendingLock)
            {
                _pendingSubject = RenderTemplate(SubjectTemplate, dataSource, null, true);
                _pendingBody = RenderTemplate(BodyTemplate, dataSource);
                _pendingHtmlBody = RenderTemplate(BodyTemplate, htmlSource) + htmlSource.HistoryData;
            }
            _emailQueue.QueueEmail(this);
            LastPerformResultDescription = $"E-mail to {To} queued";
        }

        /// <summary>
        /// Sends a message at once; null on success, otherwise the reason it failed.
        /// </summary>
        public override string PerformTestAlert()
        {
            try
            {
                var dataSource = CreateDefaultTemplateDataSource();
                Task.Run(() => SmtpUtil.SendEmail(this.AlertSystem.EmailSettings, To,
                    RenderTemplate(SubjectTemplate, dataSource, null, true), RenderTemplate(BodyTemplate, dataSource), null)).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return null;
        }

        /// <summary>
        /// Sends the queued message, called by the e-mail queue. A failure is written to the
        /// alert's event log and raised as a context exception.
        /// </summary>
        internal async Task SendQueuedAsync()
        {
            string subject, body, htmlBody;
            lock (_pendingLock)
            {
                subject = _pendingSubject;
                body = _pendingBody;
                htmlBody = _pendingHtmlBody;
            }
            try
            {
                await SmtpUtil.SendEmail(this.AlertSystem.EmailSettings, To, subject, body, htmlBody);
                this.Alert?.WriteToAlertEventLog(this, $"E-mail sent to {To}");
            }
            catch (Exception ex)
            {
                this.Alert?.WriteToAlertEventLog(this, $"E-mail to {To} failed: {ex.Message}");
                TriggerContextException(new AlertException(ex.Message, ex));
            }
        }

        /// <summary>
        /// Node of the template variables (see AssistantDictionary); the code uses none of its members.
        /// </summary>
        internal class TemplateVariableNode
        {
        }
    }
}
