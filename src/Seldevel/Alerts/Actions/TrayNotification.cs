/*
 * Reacts to alert state changes on the client by turning the tray icon red and popping up a
 * templated message through two host-supplied delegates, and turns the icon back when the alert
 * passes again. The delegates must be assigned before PerformAction, PerformTestAlert or
 * PerformStop invoke them. _hasRegisteredRedIcon links PerformAction to PerformStop, so that
 * stopping restores an icon this action turned red.
 */
using CoreLib;
using Seldevel.Settings;
using MetaUI;
using Seldevel.Common;
using Seldevel.Model;

namespace Seldevel.Alerts.Actions {
    public class TrayNotification : AlertAction {

        public delegate void PerformTrayNotificationDelegate (string title, string message, bool showRedIcon);
        public delegate void PerformTrayIconChangeDelegate (bool makeRed);

        public TrayNotification () {
            // PerformAction itself still acts only when didChange is true, whatever the trigger
            // setting.
            this.StateTrigger = ConditionStateTrigger.AlwaysNotifyAction;
        }

        public override string TypeID => "trayNotification";
        public override string TypeName => "Tray Icon Alert";

        public override bool ClientSide => true;

        [Setting ("true")]
        public bool ChangeIconRed { get; set; }

        [Setting ("true")]
        public bool ShouldPopupMessage { get; set; }

        [Setting ("Alert on {{Host.PreferredName}}")]
        public string PopupMessageTemplate { get; set; }

        [MetaSettingIgnore]
        public PerformTrayNotificationDelegate PerformTrayNotification { get; set; }

        [MetaSettingIgnore]
        public PerformTrayIconChangeDelegate PerformTrayIconChange { get; set; }

        /// <summary>
        /// Set when the icon is turned red and cleared when it is turned back, so PerformStop knows
        /// whether a reset is needed.
        /// </summary>
        private bool _hasRegisteredRedIcon;

        public override void PerformAction (AlertEvaluationState state, bool didChange, ITraceEventArgs traceEventArgs) {
            // Only transitions matter: a repeated Failed or Passed with didChange false does
            // nothing, and any other state is ignored.
            if (state == AlertEvaluationState.Failed && didChange) {
                if (ChangeIconRed) {
                    _hasRegisteredRedIcon = true;
                    PerformTrayIconChange(true);
                }
                if (ShouldPopupMessage) {
                    var message = CreateAlertMessage ();
                    var title = $"Alert from {this.Alert.Name}";
                    SendTrayNotification (title, message, this.ChangeIconRed);
                }
            }
            else if (state == AlertEvaluationState.Passed && didChange) {
                if (ChangeIconRed) {
                    _hasRegisteredRedIcon = false;
                    PerformTrayIconChange (false);
                }
            }
        }

        private void SendTrayNotification(string title, string message, bool showRedIcon) {
            PerformTrayNotification(title, message, showRedIcon);
        }

        private string CreateAlertMessage () {
            return RenderTemplate(PopupMessageTemplate, null, null);
        }

        public override string PerformTestAlert () {
            var title = "Example from Seldevel Alerts";
            var message = "This is a test alert. This alert is working correctly.";
            // Message precedence: the rendered template when popups are on, a placeholder sentence
            // when only the icon would change, otherwise the fixed test text; the popup is sent in
            // every case and null is returned.
            if (ShouldPopupMessage) {
                message = CreateAlertMessage ();
            } else if (ChangeIconRed) {
                message = "A tray notification would appear at this time.";
            }
            SendTrayNotification (title, message, this.ChangeIconRed);
            return null;
        }

        protected override void PerformStart () {
        }

        protected override void PerformStop () {
            if (_hasRegisteredRedIcon) {
                PerformTrayIconChange (false);
            }
        }
        public override void StubPerformAction (AlertEvaluationState state, bool didChange, ITraceEventArgs traceEventArgs) {
            this.LastPerformResultDescription = "Preview mode";
        }
    }
}
