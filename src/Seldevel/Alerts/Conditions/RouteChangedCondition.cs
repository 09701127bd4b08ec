using System;
using CoreLib;
using System.Linq;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Netface;
using Seldevel.Settings;

namespace Seldevel.Alerts.Conditions
{
    /// <summary>
    /// Route Changed: Specifies a subnet mask or the trace route is maintain a history of the last route and then compate the latest route to the stored route.  If the route over all has changed, then the condition will trigger if Host is in the provided subnet mask or if the collect has not specifed an IP mask.
    /// </summary>
    /// <seealso cref="Seldevel.Alerts.AlertCondition" />
    public class RouteChangedCondition : AlertCondition
    {
        public RouteChangedCondition()
        {
        }

        public override string TypeID => "81BCCF99-F4EE-445C-884A-566C504B88EF";
        public override string TypeName => "Route Changed";

        [Setting]
        public string RouteMask
        {
            get;
            set;
        }

        [MetaUI.MetaSettingIgnore]
        public ContextEditor PreviousRoute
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

        /// <summary>
        /// Triggers when a newly seen route adds a host outside RouteMask versus the last
        /// remembered route.
        /// </summary>
        public override void NewSample(Single sample, DateTime timeStamp)
        {
            var mask = SubnetMask.Anything;

            if (!string.IsNullOrEmpty(RouteMask))
            {
                // An empty RouteMask leaves the SubnetMask.Anything default.
                mask = SubnetMask.Create(RouteMask);
            }

            lock (Collector.Entities)
            {
                DirectoryHelper thisSample;
                // Returns without changing state when no sample set exists at this exact time
                // stamp.
                if (!Collector.Entities.SampleSets.TryGetValue(timeStamp, out thisSample))
                {
                    return;
                }

                var route = Collector.Entities.Routes.EnableDirectory(thisSample.NavigateCondition, out var isNew);
                // Only a route first seen now is compared; a route seen before keeps the current
                // state.
                if (!isNew)
                {
                    return;
                }

                if (PreviousRoute != null)
                {
                    if (thisSample.NavigateCondition != PreviousRoute)
                    {
                        foreach (var thisRoute in thisSample.NavigateCondition.Hosts)
                        {
                            if (!PreviousRoute.Hosts.Contains(thisRoute))
                            {
                                if (mask != null)
                                {
                                    // A new host inside the mask does not trigger; the loop goes
                                    // on to the next host.
                                    CurrentConditionState = mask.Contains(thisRoute.Value.IPAddress)
                                        ? AlertEvaluationState.Passed
                                        : AlertEvaluationState.Failed;
                                    if (CurrentConditionState == AlertEvaluationState.Failed)
                                    {
                                        // PreviousRoute moves to the new route only when
                                        // triggering; a change that stays inside the mask keeps
                                        // the older route.
                                        PreviousRoute = thisSample.NavigateCondition;
                                        return;
                                    }
                                }
                                else
                                {
                                    //NO HOST OR MASK, SO ROUTE CHANGE IS UMBRELLA COVERAGE
                                    PreviousRoute = thisSample.NavigateCondition;
                                    CurrentConditionState = AlertEvaluationState.Failed;
                                    return;
                                }
                            }
                        }
                        CurrentConditionState = AlertEvaluationState.Passed;
                        return;
                    }
                }

                //No route saved, or the route is unchanged
                CurrentConditionState = AlertEvaluationState.Passed;
                // The first route seen is just stored and never triggers.
                PreviousRoute = thisSample.NavigateCondition;
            }
        }
    }
}
