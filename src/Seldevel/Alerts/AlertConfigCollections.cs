/*
 * Keeps the in-memory lists of alert, condition and action configs plus the host and mask
 * bindings, and merges saved bundles into them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Seldevel.Alerts
{
    public class AlertConfigCollections
    {
        public List<HostMaskAlertBinding> HostMaskAlertBindings { get; private set; } = new List<HostMaskAlertBinding>();
        public List<SessionHostAlertBinding> SessionHostAlertBindings { get; private set; } = new List<SessionHostAlertBinding>();

        public List<AlertConfig> AlertConfigs { get; private set; } = new List<AlertConfig>();
        public List<AlertConditionConfig> ConditionConfigs { get; private set; } = new List<AlertConditionConfig>();
        public List<AlertActionConfig> ActionsConfigs { get; private set; } = new List<AlertActionConfig>();

        /// <summary>
        /// Replaces the alert with the bundle's ID in place, or appends it if new. It then drops
        /// any condition or action sharing an ID with the bundle's and appends the bundle's own.
        /// For example, alerts with IDs 1, 2, 3 keep that order when 2 is updated, while its
        /// condition and actions move to the end.
        /// </summary>
        public void UpsertComponentConfigBundle(AlertComponentConfigBundle configBundle)
        {
            var existingAlertConfig = this.AlertConfigs.FirstOrDefault(a => a.ID == configBundle.AlertConfig.ID);
            if (existingAlertConfig != null)
            {
                int existingIndex = this.AlertConfigs.IndexOf(existingAlertConfig);
                this.AlertConfigs.RemoveAt(existingIndex);
                this.AlertConfigs.Insert(existingIndex, configBundle.AlertConfig);
            }
            else
            {
                this.AlertConfigs.Add(configBundle.AlertConfig);
            }
            this.ConditionConfigs.RemoveAll((a) => a.ID == configBundle.ConditionConfig.ID);
            this.ActionsConfigs.RemoveAll((a) => configBundle.ActionConfigs.Any(c => c.ID == a.ID));

            this.ConditionConfigs.Add(configBundle.ConditionConfig);
            this.ActionsConfigs.AddRange(configBundle.ActionConfigs);
        }
    }
}
