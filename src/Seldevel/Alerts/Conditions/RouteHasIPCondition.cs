/*
 * Fails when a newly seen route passes through a given IP address or subnet. Each new sample looks
 * up its sample set by timestamp and registers that sample's route in the collector's route
 * directory. Only when the route is new are its hosts checked against UserEnteredIP and the mask;
 * a missing sample set or a known route leaves the state unchanged.
 */
using System;
using CoreLib;
using System.Linq;
using Seldevel.Controller;
using Seldevel.Netface;
using Seldevel.Settings;

namespace Seldevel.Alerts.Conditions
{
    /// <summary>
    /// Route Has Subnet: Specifies an IP address and a subnet mask in IP mask format. Ex: 255.255.0.0.  If the mask is not provided, then this conditions will be triggered if the route has the exact IP Address.
    /// </summary>
    /// <seealso cref="Seldevel.Alerts.AlertCondition" />
    public class RouteHasIPCondition : AlertCondition
    {
        public RouteHasIPCondition()
        {
        }

        public override string TypeID => "1B2BA410-7E6E-4F3C-B1E4-54DB87EFE694";
        public override string TypeName => "Route Has IP";

        [Setting("203.0.113.10")]
        public string UserEnteredIP
        {
            get;
            set;
        }

        [Setting]
        public string AlertIPMask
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
            // IPAddress.Parse throws when the setting is not a valid address, so a bad setting
            // stops the evaluation before the lock is taken.
            var IPForAlert = System.Net.IPAddress.Parse(UserEnteredIP);
            var mask = SubnetMask.Anything;

            if (!string.IsNullOrEmpty(AlertIPMask))
            {
                mask = SubnetMask.Create(AlertIPMask);
            }

            lock (Collector.Entities)
            {
                DirectoryHelper thisSample;

                if (!Collector.Entities.SampleSets.TryGetValue(timeStamp, out thisSample))
                {
                    return;
                }

                // istNew reports whether EnableDirectory had not seen this route before; an
                // already known route is not judged again.
                bool istNew;
                var thisRoute = Collector.Entities.Routes.EnableDirectory(thisSample.NavigateCondition, out istNew);

                if (istNew)
                { 
                    // A host matches when its address lies inside mask or equals UserEnteredIP,
                    // and a single matching host is enough to fail the condition.
                    if (mask != null)
                        CurrentConditionState = thisSample.NavigateCondition.Hosts.Any(s => mask.Contains(s.Value.IPAddress) || s.Value.IPAddress.Equals(IPForAlert))
                            ? AlertEvaluationState.Failed
                            : AlertEvaluationState.Passed;
                    else
                        CurrentConditionState = thisSample.NavigateCondition.Hosts.Any(s => s.Value.IPAddress.Equals(IPForAlert))
                            ? AlertEvaluationState.Failed
                            : AlertEvaluationState.Passed;
                }
            }
        }
    }
}
