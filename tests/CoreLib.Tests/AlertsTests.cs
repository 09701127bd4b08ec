using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using CoreLib;
using Newtonsoft.Json.Linq;
using Seldevel.Alerts;
using Seldevel.Alerts.Conditions;
using Seldevel.Model;
using Xunit;

namespace CoreLib.Tests
{
    public class AlertsTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "alerts-" + Guid.NewGuid().ToString("N"));

        public AlertsTests()
        {
            Directory.CreateDirectory(_dir);
            NodeEditor.childUserData = _dir;
            NodeEditor.HideDatabase = new SQLitePCL.SQLite3Provider_e_sqlite3();
        }

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        private BuilderManager OpenStore()
        {
            return new BuilderManager(new AssemblyTree("alerts.db", _dir, true, AssistantResolver.captionInstance), ex => throw ex);
        }

        /// <summary>Records each run; stands for an action in the alert under test.</summary>
        private sealed class ProbeAction : AlertAction
        {
            public readonly List<Tuple<AlertEvaluationState, bool>> Runs = new List<Tuple<AlertEvaluationState, bool>>();
            public override string TypeID => "probe";
            public override string TypeName => "Probe";
            public override string PerformTestAlert() => null;
            protected override void PerformStart() { }
            protected override void PerformStop() { }
            public override void PerformAction(AlertEvaluationState state, bool didChange, ITraceEventArgs traceEventArgs)
            {
                Runs.Add(Tuple.Create(state, didChange));
                LastPerformResultDescription = "probe ran";
            }
        }

        [Fact]
        public void Store_SavesReloadsLogsAndDeletesAlertRows()
        {
            var store = OpenStore();
            var bundle = new AlertComponentConfigBundle
            {
                AlertConfig = new AlertConfig { ID = 1, Name = "latency" },
                ConditionConfig = new AlertConditionConfig { ID = 2, Name = "c", ConditionType = "Timer", ConfigData = JObject.Parse("{\"SecondsBetween\":600}") },
                ActionConfigs = { new AlertActionConfig { ID = 3, Name = "a", ActionType = "AddComment", ConfigData = new JObject(), StateTrigger = ConditionStateTrigger.EachTimeAlertConditionsFail } }
            };
            store.NavigateCondition(bundle);
            store.AllocateSolution(new SessionHostAlertBinding(4, 1, "session", 7));
            store.UpdateOutline(new HostMaskAlertBinding { ID = 5, AlertID = 1, IPMask = global::Utils.BuilderSiteBitmapScope.RegisterTextFile("10.0.0.0/8") });
            for (int i = 0; i < 3; i++)
                store.InsertToolbar(new AlertLogEntry { AlertID = 1, AlertActionID = 3, AlertActionType = "AddComment", AlertConditionID = 2, SessionID = "session", HostID = 7, Timestamp = DateTime.UtcNow, ConditionState = ConditionTriggeredState.FailChanged, ActionDesc = "entry " + i }, 2);

            // A second open of the same file finds the rows the first one wrote.
            var loaded = OpenStore().IncreaseTextFile();
            Assert.Equal(new[] { 3 }, loaded.AlertConfigs.Single().ActionIDs);
            Assert.Equal(2, loaded.AlertConfigs.Single().ConditionID);
            Assert.Equal(600, (int)loaded.ConditionConfigs.Single().ConfigData["SecondsBetween"]);
            Assert.Same(ConditionStateTrigger.EachTimeAlertConditionsFail, loaded.ActionsConfigs.Single().StateTrigger);
            Assert.Equal("session", loaded.SessionHostAlertBindings.Single().SessionID);
            Assert.True(loaded.HostMaskAlertBindings.Single().IPMask.AllocateSolution(IPAddress.Parse("10.1.2.3")));
            // The log keeps the newest entries up to its limit.
            Assert.Equal(new[] { "entry 1", "entry 2" }, store.BatchBuildServer().Select(e => e.ActionDesc).OrderBy(d => d));

            store.PrintAddin("1");
            store.CleanComponent("2");
            store.RegisterTextFile("3");
            store.RemoveSessionHostAlertBinding("4");
            store.EnableDirectory("1");
            var emptied = store.IncreaseTextFile();
            Assert.Empty(emptied.AlertConfigs);
            Assert.Empty(emptied.ConditionConfigs);
            Assert.Empty(emptied.ActionsConfigs);
            Assert.Empty(emptied.SessionHostAlertBindings);
            Assert.Empty(emptied.HostMaskAlertBindings);
        }

        [Fact]
        public void Alert_TimerConditionTriggeringOnSamples_FiresStartActionOnce()
        {
            var condition = new TimerCondition { SecondsBetween = 600 };
            var onStart = new ProbeAction { StateTrigger = ConditionStateTrigger.WhenAlertConditionsStart };
            var onEveryPass = new ProbeAction { StateTrigger = ConditionStateTrigger.EachTimeAlertConditionsPass };
            var alert = new Alert(null, new AlertConfig { ID = 1, Name = "timer" }, null, null, condition, new List<AlertAction> { onStart, onEveryPass });
            var fired = new List<AlertAction>();
            alert.AlertActionFired += (a, action, c, state, changed, args) => fired.Add(action);

            var hop = typeof(Alert).GetMethod("HostEvents_TraceHop", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(ITraceEventArgs) }, null);
            var t0 = new DateTime(2024, 1, 1, 12, 0, 0, DateTimeKind.Utc);
            // Seeds the condition (fails: the timer has never run), then passes, fails after the
            // interval, and passes again.
            foreach (var seconds in new[] { 0, 1, 601, 602 })
                hop.Invoke(alert, new object[] { new OutlineAttribute("collector", 7, t0.AddSeconds(seconds)) });

            Assert.Equal(new[] { Tuple.Create(AlertEvaluationState.Failed, true) }, onStart.Runs);
            Assert.Equal(2, onEveryPass.Runs.Count);
            Assert.Equal(3, fired.Count);
        }

        [Fact]
        public void TimerCondition_FailsOnlyOnTheSampleThatCrossesTheInterval()
        {
            var condition = new TimerCondition { SecondsBetween = 600 };
            var t0 = new DateTime(2024, 1, 1, 12, 0, 0, DateTimeKind.Utc);

            condition.NewSample(1f, t0);
            Assert.Equal(AlertEvaluationState.Failed, condition.CurrentConditionState);
            condition.NewSample(1f, t0.AddSeconds(599));
            Assert.Equal(AlertEvaluationState.Passed, condition.CurrentConditionState);
            condition.NewSample(1f, t0.AddSeconds(600));
            Assert.Equal(AlertEvaluationState.Failed, condition.CurrentConditionState);
        }
    }
}
