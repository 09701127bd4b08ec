/*
 * Wraps a collector and its host, configuring a RegistryResolver in the constructor from the host,
 * collector, config name, status and sentinel name, and exposes the collector's IDs with a
 * per-instance GUID.
 */
using System;
using Seldevel.Controller;
using Seldevel.Model;

namespace CoreLib
{
    public class StubEditor
    {
        #region Internals

        private ICollector collector;
        /// <summary>
        /// Generated once per instance in the 36-character hyphenated GUID form; no shown code
        /// reassigns it.
        /// </summary>
        private string uniqueID = Guid.NewGuid().ToString();

        #endregion

        public RegistryResolver collectorEvaluator;
        public IHost host;
        public object hostLabel;
        public bool collectorConnected;

        public StubEditor(IHost host, ICollector collector, bool connected, string configName, CollectorStatus status, string senentlName)
        {
            this.Collector = collector;
            this.collectorEvaluator = new RegistryResolver(0);
            // Host is set before NavigateCondition runs; the remaining evaluator properties are
            // set only afterwards.
            this.collectorEvaluator.Host = host;
            bool interruptable = this.collectorEvaluator.NavigateCondition(0, connected, host);

            this.collectorEvaluator.Collector = collector;
            this.collectorEvaluator.ConfigName = configName;
            this.collectorEvaluator.CollectorStatus = status;
            this.collectorEvaluator.SentinelName = senentlName;

            this.host = host;
            this.collectorConnected = connected;
        }

        public ICollector Collector { get => collector; set => collector = value; }
        /// <summary>
        /// Both IDs are read through Collector on each access, so they throw if Collector is null.
        /// </summary>
        public string CollectorID { get => Collector.CollectorID; }
        public string SessionID { get => Collector.SessionID; }
        public string UniqueID { get => uniqueID; private set => uniqueID = value; }
    }
}
