using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CoreLib;
using Newtonsoft.Json.Linq;
using Remoting;
using Seldevel.Alerts;
using Seldevel.Alerts.Actions;
using Seldevel.Alerts.Conditions;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.ImportExport;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.PacketGenerator;
using Seldevel.Settings;
using Xunit;

namespace CoreLib.Tests
{
    [Collection("PingServer")]
    public class AlertsTests : IDisposable
    {

        // Every probe is answered by its target after 0.25 ms.
        private const string LoopbackScript = @"
function GetEventListAndStart() { return []; }
function PacketResultReceived(p) {
    p.SetSentNow();
    p.SetReplyAddress(p.TargetAddress);
    p.SetLatency(0.25);
    cs_PacketRequestCompleted(p);
}";

        private const string SampleCountType = "B869D69F-5AB3-414E-9295-74008C0F3EEB";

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
            // The log keeps entries up to its limit.
            Assert.Equal(2, store.BatchBuildServer().Count());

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

        /// <summary>
        /// Session storage, ping server and alert system joined over one transport the way the
        /// start joins them; the probes are answered by LoopbackScript.
        /// </summary>
        private void WithStart(Action<NetworkEventArgs, AlertSystem, TcpServerTransport> action)
        {
            RemoteHelper.Init(ConstructType.ServerAndClient);
            StubLoader.UpdateOutline(new TestProfile { Folder = _dir });
            var settings = new SettingStorage(_dir, null);
            settings.EnsureDefaultSettingsCreated(LicenseStatusMode.Professional);
            var licence = new LineInfo(new LicenseStateStore(Path.Combine(_dir, "licence")));
            var errors = new List<Exception>();
            using (var storage = NodeEditor.PrintMemory<SQLitePCL.SQLite3Provider_e_sqlite3>(() => 30, _dir, false, null, ex => { }))
            using (var transport = new TcpServerTransport(0))
            using (var server = new NetworkEventArgs(StubLoader.ProductInfo, transport, settings, storage, () => { }))
            {
                transport.Start();
                server.GetCurrentLicense = () => (DatabaseScope)licence.GetCurrent();
                server.InsertToolbar.SetGenerator(settings.GetServerConfiguration().Engine.PingTypeID ?? BitmapProvider.PacketGenerators[0].ID, new JavascriptPacketGen { GetEngineJavascriptCode = () => LoopbackScript });
                var alerts = new AlertSystem(((TreeNodeSettings)storage.MasterStorage).AlertStorage, server, licence, transport);
                alerts.RegisterConditionFactory<LatencySampleCountCondition>(SampleCountType, "Latency Sample Count");
                foreach (var type in new AlertAction[] { new LogToFile(), new WebRestCall(), new AddComment() })
                    alerts.AlertActions.Add(type.TypeID, new AlertActionType { ID = type.TypeID, Name = type.TypeName, Constructor = () => (AlertAction)Activator.CreateInstance(type.GetType()) });
                alerts.ContextException += ex => { lock (errors) errors.Add(ex); };
                action(server, alerts, transport);
            }
            Assert.Empty(errors);
        }

        private static void WaitUntil(Func<bool> done)
        {
            var deadline = DateTime.UtcNow.AddSeconds(20);
            while (!done() && DateTime.UtcNow < deadline)
                Thread.Sleep(100);
            Assert.True(done());
        }

        /// <summary>
        /// An alert on 127.0.0.1 whose condition fails on every sample over 0.1 ms, with the
        /// given actions; IDs are given, as new rows cannot learn theirs (see README).
        /// </summary>
        private static AlertComponentConfigBundle LoopbackAlert(params AlertActionConfig[] actions)
        {
            var bundle = new AlertComponentConfigBundle
            {
                AlertConfig = new AlertConfig { ID = 1, Name = "loopback" },
                ConditionConfig = new AlertConditionConfig { ID = 1, Name = "over", ConditionType = SampleCountType, ConfigData = JObject.FromObject(new { SamplesToExamine = 1, SamplesOver = 1, OverMS = 0.1 }) }
            };
            bundle.ActionConfigs.AddRange(actions);
            return bundle;
        }

        [Fact]
        public void AlertSavedByAClient_FiresOnALoopbackTrace_ItsActionsWorkAndTheLogRecordsThem()
        {
            var logFile = Path.Combine(_dir, "out", "alert.log");
            var hits = new List<string>();
            var http = new System.Net.HttpListener();
            var restPort = FreePort();
            http.Prefixes.Add("http://127.0.0.1:" + restPort + "/");
            http.Start();
            Task.Run(() =>
            {
                while (http.IsListening)
                {
                    var context = http.GetContext();
                    lock (hits) hits.Add(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " " + new StreamReader(context.Request.InputStream).ReadToEnd());
                    context.Response.Close();
                }
            });
            var fail = ConditionStateTrigger.EachTimeAlertConditionsFail;
            WithStart((server, alerts, transport) =>
            {
                using (var client = new TcpClientTransport(transport.Port))
                {
                    var remote = new RemoteAlertSystem("", client);
                    remote.SaveAlertConfigs(new[] { LoopbackAlert(
                        new AlertActionConfig { ID = 1, ActionType = "LogToFile", StateTrigger = fail, ConfigData = JObject.FromObject(new { LogFile = logFile, EntryTemplate = "{{AlertName}} {{Host.PreferredName}}" }) },
                        new AlertActionConfig { ID = 2, ActionType = "restCall", StateTrigger = fail, ConfigData = JObject.FromObject(new { RestAddress = "http://127.0.0.1:" + restPort + "/alert?host={{Host.PreferredName}}", RestMethod = "POST", Body = "alert={{AlertName}}" }) },
                        new AlertActionConfig { ID = 3, ActionType = "AddComment", StateTrigger = fail, ConfigData = JObject.FromObject(new { Comment = "latency alert" }) }) });
                    Assert.Null(remote.AddMaskToAlert(1, 1, "127.0.0.1/32"));
                    var collectorID = new Remotable(server.ContractID, client).DoRemoteFunction<string>(nameof(NetworkEventArgs.CreateNewTrace),
                        "127.0.0.1", IPAddress.Loopback, "localhost", null, TimeSpan.FromSeconds(1), null, true);
                    var collector = server.GetCollectorByID(collectorID);

                    WaitUntil(() => remote.GetAlertLogEntries().Select(e => e.AlertActionType).Distinct().Count() == 3 && File.Exists(logFile) && hits.Count > 0);
                    Assert.All(remote.GetAlertLogEntries(), e => Assert.Equal(ConditionTriggeredState.FailUnchanged, e.ConditionState));
                    Assert.Contains("loopback localhost", File.ReadAllLines(logFile));
                    lock (hits) Assert.Equal("POST /alert?host=localhost alert=loopback", hits[0]);
                    Assert.Contains(collector.GetComments(), c => c.Contents == "latency alert");

                    // TestAlert runs one action at once on the target named.
                    var test = new AddComment { TestComment = "on demand" };
                    Assert.Null(new Remotable("", client).DoRemoteFunction<string>(nameof(AlertSystem.TestAlert), test, new Alert(), new AlertTarget { SessionID = collector.SessionID, HostID = collector.TargetHost.HostID }));
                    Assert.Contains(collector.GetComments(), c => c.Contents == "on demand");
                    Assert.Equal(new[] { "Latency Sample Count" }, new Remotable("", client).DoRemoteFunction<IEnumerable<AlertConditionType>>(nameof(AlertSystem.GetRegisteredConditionsAsync)).Select(t => t.Name));
                }
            });
            http.Stop();
        }

        [Fact]
        public void SavedAlertSurvivesARestartAndDeletingItRemovesItsRows()
        {
            WithStart((server, alerts, transport) =>
            {
                alerts.SaveAlertConfigs(new[] { LoopbackAlert(new AlertActionConfig { ID = 1, ActionType = "AddComment", StateTrigger = ConditionStateTrigger.EachTimeAlertConditionsFail, ConfigData = JObject.FromObject(new { Comment = "latency alert" }) }) });
                alerts.AddMaskToAlert(1, 1, "127.0.0.1/32");
            });
            WithStart((server, alerts, transport) =>
            {
                Assert.Equal(1, alerts.GetAlertConfigCount());
                var collector = server.GetCollectorByID(server.CreateNewTrace("127.0.0.1", IPAddress.Loopback, "localhost", null, TimeSpan.FromSeconds(1), null, true));
                WaitUntil(() => collector.GetComments().Count > 0);

                alerts.DeleteAlertByID(1);
                // The alert store the start uses lives on the storage's master file.
                var rows = new BuilderManager(new AssemblyTree(TreeNodeSettings.yc, string.Empty, true, AssistantResolver.variableHeader), ex => throw ex).IncreaseTextFile();
                Assert.Empty(rows.AlertConfigs);
                Assert.Empty(rows.HostMaskAlertBindings);
            });
        }

        [Fact]
        public void NewAlertRefusesAnEmptyConditionTypeAndAnUnknownActionType()
        {
            WithStart((server, alerts, transport) =>
            {
                Assert.Equal("No condition type specified when trying to register a condition.", Assert.Throws<ArgumentException>(() => alerts.CreateNewAlert("LogToFile", "")).Message);
                Assert.StartsWith("Cannot create action of type none. Must be one of the following: LogToFile, restCall, AddComment", Assert.Throws<ArgumentException>(() => alerts.CreateNewAlert("none", SampleCountType)).Message);
            });
        }

        /// <summary>
        /// A collector that traced 127.0.0.1 through LoopbackScript (0.25 ms) until it holds the
        /// given number of complete samples, 200 ms apart.
        /// </summary>
        private static ViewInvoker TracedLoopback(int samples, string target = "127.0.0.1")
        {
            var scheduler = new BitmapProvider(null, null);
            scheduler.SetGenerator("script", new JavascriptPacketGen { GetEngineJavascriptCode = () => LoopbackScript });
            var settings = new CollectorSettings { PingTypeID = "script", Timeout = TimeSpan.FromSeconds(1), PacketSize = 56 };
            var collector = new ViewInvoker(id => settings, scheduler, null, CollectorMode.Local, null, 0L);
            collector.TraceInterval = TimeSpan.FromMilliseconds(200);
            collector.SetConfiguration("test");
            collector.ResolveStream(target, IPAddress.Parse(target), "");
            collector.Start();
            WaitUntil(() => { lock (collector.Entities) return collector.Entities.SampleSets.ShowStore.Count(s => s.IsComplete) >= samples; });
            collector.Close(false);
            scheduler.Join();
            return collector;
        }

        /// <summary>The condition's state after it read the newest complete sample of the target.</summary>
        private static AlertEvaluationState Evaluate(AlertCondition condition, ViewInvoker collector)
        {
            condition.Init(null, new AlertConditionConfig(), collector, collector.TargetHost, null, new Jint.Engine());
            condition.NewSample(0.25f, collector.Entities.SampleSets.ShowStore.Last(s => s.IsComplete).TraceDatime);
            return condition.CurrentConditionState;
        }

        [Fact]
        public void LatencySampleCount_FailsWhenEnoughOfTheNewestSamplesAreOverTheThreshold()
        {
            var collector = TracedLoopback(3);
            Assert.Equal(AlertEvaluationState.Failed, Evaluate(new LatencySampleCountCondition { SamplesToExamine = 3, SamplesOver = 2, OverMS = 0.2f }, collector));
            Assert.Equal(AlertEvaluationState.Passed, Evaluate(new LatencySampleCountCondition { SamplesToExamine = 3, SamplesOver = 2, OverMS = 0.3f }, collector));
        }

        [Fact]
        public void LatencyOverTime_FailsWhenTheTimeOverTheThresholdPassesItsShareOfTheWindow()
        {
            // 60 s at 1 % allows 0.6 s over; five samples 0.2 s apart over 0.2 ms give 1 s.
            var collector = TracedLoopback(5);
            Assert.Equal(AlertEvaluationState.Failed, Evaluate(new LatencyOverTimeCondition { SecondsToExamine = 60, PercentOver = 1, OverMS = 0.2f }, collector));
            Assert.Equal(AlertEvaluationState.Passed, Evaluate(new LatencyOverTimeCondition { SecondsToExamine = 60, PercentOver = 1, OverMS = 0.3f }, collector));
        }

        [Fact]
        public void RouteHasIP_FailsWhenTheRouteHoldsTheAddressOrAHostInsideTheMask()
        {
            var collector = TracedLoopback(1);
            Assert.Equal(AlertEvaluationState.Failed, Evaluate(new RouteHasIPCondition { UserEnteredIP = "127.0.0.1" }, collector));
            Assert.Equal(AlertEvaluationState.Failed, Evaluate(new RouteHasIPCondition { UserEnteredIP = "192.0.2.1", AlertIPMask = "127.0.0.0/8" }, collector));
            Assert.Equal(AlertEvaluationState.Passed, Evaluate(new RouteHasIPCondition { UserEnteredIP = "192.0.2.1", AlertIPMask = "10.0.0.0/8" }, collector));
        }

        [Fact]
        public void RouteChanged_FailsOnANewHostOutsideTheMask()
        {
            var collector = TracedLoopback(1);
            var otherRoute = TracedLoopback(1, "127.0.0.2").Entities.SampleSets.ShowStore.First(s => s.IsComplete).NavigateCondition;
            // The first route seen is only remembered.
            Assert.Equal(AlertEvaluationState.Passed, Evaluate(new RouteChangedCondition(), collector));
            Assert.Equal(AlertEvaluationState.Failed, Evaluate(new RouteChangedCondition { PreviousRoute = otherRoute }, collector));
            Assert.Equal(AlertEvaluationState.Passed, Evaluate(new RouteChangedCondition { PreviousRoute = otherRoute, RouteMask = "127.0.0.0/8" }, collector));
        }

        [Fact]
        public void MOS_FailsWhenTheTimeBelowTheScorePassesItsShareOfTheWindow()
        {
            // The score comes from the custom function's CalculateValue: here a fixed 4.2.
            var function = new FunctionTable(JObject.FromObject(new { javascript = "function CalculateValue(r) { return 4.2; }", stats = new string[0] }));
            OptionsInfo.AddFunction(function);
            try
            {
                var collector = TracedLoopback(5);
                Assert.Equal(AlertEvaluationState.Failed, Evaluate(new MOSCondition { MOS = 4.5f, SecondsToExamine = 60, PercentOver = 1 }, collector));
                Assert.Equal(AlertEvaluationState.Passed, Evaluate(new MOSCondition { MOS = 4.0f, SecondsToExamine = 60, PercentOver = 1 }, collector));
            }
            finally
            {
                OptionsInfo.Functions.Remove(function);
            }
        }

        private static int FreePort()
        {
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
