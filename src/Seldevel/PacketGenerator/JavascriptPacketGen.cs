using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using CoreLib;
using Jint;
using Jint.Native;
using Newtonsoft.Json.Linq;
using Seldevel.PacketGenerator;

namespace Seldevel.PacketGenerator {
    /// <summary>
    /// Hands each queued probe request to the script's PacketResultReceived function on a dedicated
    /// worker and raises OnPacketResponse or ContextException with the outcome.
    /// </summary>
    public class JavascriptPacketGen : IPacketGenerator {

        public event MemoryTable ContextException;
        public event EventHandler<PacketInformation> OnPacketResponse;
        public event Action AboutToExecuteJSEngine;

        public bool IsDebugging;

        public bool IsOverScheduled {
            get {
                return false;
            }
        }

        public Jint.Engine Engine { get { return _engine; } }

        protected bool _started = false;
        private Jint.Engine _engine;
        private BufferBlock<PacketInformation> _packetRequests;
        private CancellationTokenSource _cancelToken;
        private ConcurrentExclusiveSchedulerPair _syncCtx;

        private PacketGenInfo _genInfo;

        private string _engineJsCode = null;
        public Func<string> GetEngineJavascriptCode { get; set; }

        public Func<HttpClient> PlatformHttpClientFactory = null;

        public JavascriptPacketGen(PacketGenInfo genInfo = null) {
            _genInfo = genInfo;
        }

        public void EnsureStarted() {
            if (!_started)
                this.Start();
        }

        public void Start() {
            if (_started) {
                throw new Exception("Javascript packet generator already started.");
            }

            // GetEngineJavascriptCode must be assigned before Start, and a null or whitespace
            // result throws before any state is created, leaving the generator unstarted.
            _engineJsCode = GetEngineJavascriptCode();

            if (string.IsNullOrWhiteSpace(_engineJsCode)) {
                throw new Exception($"Failure to load script code.");
            }

            // Marked started before the engine exists, so an exception from script execution below
            // still leaves the generator flagged as started and a second Start throws.
            _started = true;

            _cancelToken = new CancellationTokenSource();
            _packetRequests = new BufferBlock<PacketInformation>();
            _syncCtx = new ConcurrentExclusiveSchedulerPair();

            // This sets the context on the calling thread, so the servicer task below is scheduled
            // onto the queue thread this context starts, not onto the thread pool.
            SynchronizationContext.SetSynchronizationContext(new SingleThreadSynchronizationContext());
            var blockRunningTask = Task.Factory.StartNew(() => {
                this.ThreadPrioritySetter();
                this.PacketSendServicer();
            }, _cancelToken.Token, TaskCreationOptions.LongRunning, TaskScheduler.FromCurrentSynchronizationContext());

            // AllowClr takes assemblies, so every public type in the assemblies of these types
            // becomes reachable from script, not only the types listed.
            var allowedTypes = new Type[] { typeof(IList), typeof(ArrayList), typeof(List<>), typeof(List<string>), typeof(PacketInformation), typeof(Jint.Runtime.JavaScriptException) };
            _engine = new Jint.Engine(cfg => {
                cfg.AllowClr(allowedTypes.Select((t) => t.GetTypeInfo().Assembly).ToArray());
                cfg.DebugMode(this.IsDebugging);
            });
            _engine.SetValue("ts_engine", this);
            _engine.SetValue("jsAwait", (Action<Task, Func<JsValue, JsValue[], JsValue>>)JsAwait);
            _engine.SetValue("cs_writeln", (Action<object>)Console.WriteLine);

            _engine.SetValue("cs_PacketRequestCompleted", (Action<PacketInformation>)((p) => {
                OnPacketResponse(this, p);
            }));
            _engine.SetValue("cs_createNewHttpClient", (Func<HttpClient>)this.CreateNewHttpClient);

            AboutToExecuteJSEngine?.Invoke();

            // The script must define GetEventListAndStart, and every name set above must be in
            // place before the script runs.
            var bla = _engine.Execute(_engineJsCode);
            var eventListResult = _engine.Invoke("GetEventListAndStart");
        }

        /// <summary>
        /// Callback follows the error-first convention: (error, null) on failure, (null, result) on
        /// success. Reads Result by reflection, so a plain Task without a Result property lands in
        /// the failure branch.
        /// </summary>
        public async void JsAwait(Task task, Func<JsValue, JsValue[], JsValue> callback) {
            try {
                await task;
                var dyn = task.GetType().GetProperty("Result").GetValue(task);
                var res = JsValue.FromObject(this._engine, dyn);
                // A throw inside the success callback goes to ContextException, so it is never
                // reported back to the script as the awaited task's failure.
                try {
                    callback(JsValue.Undefined, new JsValue[] { JsValue.Null, res });
                } catch (Exception e) {
                    ContextException(e, null);
                }
            }
            catch (Exception e) {
                callback(JsValue.Undefined, new JsValue[] {
                    JsValue.FromObject(this._engine, e),
                    JsValue.Null
                });
                return;
            }
        }

        public void Stop() {
            if (_started) {
                _started = false;
            }

            // Completing the buffer lets the servicer's OutputAvailableAsync return false and the
            // loop end once queued requests are drained.
            _packetRequests.Complete();
            _cancelToken.Cancel();
        }

        public decimal PacketsSent { get; set; }

        public void SendPackets(params PacketInformation[] packetRequests) {
            foreach (PacketInformation p in packetRequests) {
                DataflowBlock.Post(_packetRequests, p);
            }
        }

        public Action ThreadPrioritySetter { get; set; }

        /// <summary>
        /// Loops until the buffer completes; one failing request is reported with its CollectorID
        /// and marked not participating, and the loop keeps running.
        /// </summary>
        private async void PacketSendServicer() {
            try {
                while (await DataflowBlock.OutputAvailableAsync(_packetRequests)) {
                    PacketInformation p = await DataflowBlock.ReceiveAsync(_packetRequests);
                    try {
                        var packetResultReceivedResult = this._engine.Invoke("PacketResultReceived", p);
                    } catch (Exception e) {
                        p.SetNotParticipating(null);
                        OnPacketResponse(this, p);
                        // Engine invocation errors are often wrapped, so the inner exception is
                        // reported when present.
                        var exceptionToReport = e.InnerException != null ? e.InnerException : e;
                        ContextException(exceptionToReport, p.CollectorID);
                    }
                }
            }
            catch (OperationCanceledException) {
                return;
            } catch (Exception e) {
                ContextException(e, null);
            }

        }

        public HttpClient CreateNewHttpClient() {
            if (PlatformHttpClientFactory != null)
                return PlatformHttpClientFactory();

            return new HttpClient();
        }

        private class SingleThreadSynchronizationContext : SynchronizationContext, IDisposable {
            private BlockingCollection<Tuple<SendOrPostCallback, object>> _queue = new BlockingCollection<Tuple<SendOrPostCallback, object>>();

            public SingleThreadSynchronizationContext() {
                Task.Factory.StartNew(this.ServiceQueue, TaskCreationOptions.LongRunning);
            }

            void ServiceQueue() {
                foreach (var item in _queue.GetConsumingEnumerable()) {
                    item.Item1(item.Item2);
                }
            }

            /// <summary>
            /// Posts are only queued here; ServiceQueue runs them one at a time on its own
            /// long-running thread, in order.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) {
                bool result = _queue.TryAdd(new Tuple<SendOrPostCallback, object>(d, state));
            }

            public override void Send(SendOrPostCallback d, object state) {
                base.Send(d, state);
            }

            public void Dispose() {
                _queue.CompleteAdding();
            }
        }

    }

}
