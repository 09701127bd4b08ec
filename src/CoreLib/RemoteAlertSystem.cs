using Remoting;
using System;
using System.Collections.Generic;
using Seldevel.Alerts;
using Seldevel.Controller;
using Seldevel.Settings.Server;

namespace CoreLib
{
    public class RemoteAlertSystem : Remotable, IAlertSystem
    {
        /// <summary>
        /// Name and transport go straight to the Remotable base, which all later remote calls and
        /// event subscriptions use.
        /// </summary>
        public RemoteAlertSystem(string name, IClientTransport transport) : base(name, transport)
        {
        }

        public EmailSettings EmailSettings
        {
            // Reading this property on the client always throws InvalidOperationException; nothing
            // is fetched remotely.
            get { throw new InvalidOperationException(); }
        }

        public ConditionStateTrigger[] ConditionStateTriggers
        {
            get { throw new InvalidOperationException(); }
        }

        public event EditorResolver ClientAlertActionFired
        {
            // Handlers are registered with the base under the event's own name, so removing a
            // handler must pass the same delegate that was added.
            add { base.SubscribeEvent(value, nameof(ClientAlertActionFired)); }
            remove { base.UnsubscribeEvent(value, nameof(ClientAlertActionFired)); }
        }

        public event ClientAlertActionHandler ClientAlertActionTested
        {
            add { base.SubscribeEvent(value, nameof(ClientAlertActionTested)); }
            remove { base.UnsubscribeEvent(value, nameof(ClientAlertActionTested)); }
        }

        public string GetAlertActionName(string alertActionTypeID)
        {
            // Answers with fixed text for every ID, without a remote call.
            return "Alert action name unavailable";
        }

        public IEnumerable<AlertLogEntry> GetAlertLogEntries()
        {
            return base.DoRemoteFunction<IEnumerable<AlertLogEntry>>(base.GetMemberName(nameof(GetAlertLogEntries)), new object[0]);
        }

        public IEnumerable<ISessionAlertConfig> GetAllAlertConfigsForSession(string sessionID)
        {
            string memberName = base.GetMemberName(nameof(GetAllAlertConfigsForSession));
            return base.DoRemoteFunction<IEnumerable<ISessionAlertConfig>>(memberName, new object[] { sessionID });
        }

        public void AddHostToAlert(int alertID, string sessionID, int hostID)
        {
            string memberName = base.GetMemberName(nameof(AddHostToAlert));
            base.DoRemoteFunction(memberName, new object[] { alertID, sessionID, hostID });
        }

        public string AddMaskToAlert(int alertID, int maskID, string mask)
        {
            string memberName = base.GetMemberName(nameof(AddMaskToAlert));
            return base.DoRemoteFunction<string>(memberName, new object[] { alertID, maskID, mask });
        }

        public void SaveAlertConfigs(IEnumerable<AlertComponentConfigBundle> configBundles)
        {
            string memberName = base.GetMemberName(nameof(SaveAlertConfigs));
            base.DoRemoteFunction(memberName, new object[] { configBundles });
        }

        public int GetAlertConfigCount()
        {
            return base.DoRemoteFunction<int>(base.GetMemberName(nameof(GetAlertConfigCount)), new object[0]);
        }
    }
}
