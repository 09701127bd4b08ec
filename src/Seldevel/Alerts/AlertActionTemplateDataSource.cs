/*
 * Supplies the values an alert message template reads, and for email builds a route and latency
 * history as HTML or plain text. Create copies the base values into an email source and turns on
 * HTML. Reading HistoryData pulls samples from the collector and uses the newest sample's hops as
 * columns. Each stored trace becomes a row of per-hop latencies. HTML output is styles, heading,
 * route tables, then the trace table; text output uses padded columns and keeps only the last hour
 * of traces.
 */
using CoreLib;
using Seldevel.Controller;
using Seldevel.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Seldevel.Alerts.Conditions;
using Newtonsoft.Json.Linq;
using Utils;

namespace Seldevel.Alerts
{
    /// <summary>
    /// Base set of template values: names and the collector are set by callers, while the time and
    /// collector-derived values are computed on each read.
    /// </summary>
    public class AlertTemplateDataSource
    {
        public IHost Host { get; set; }
        [DiskCollection]
        public ICollector Collector { get; set; }
        public string AlertName { get; set; }
        [DiskCollection]
        public AlertAction AlertAction { get; set; }
        public int ConditionFailedCount { get; set; }

        /// <summary>
        /// Both fall back when no collector is set: DestinationHost to null, ConfigName to an empty
        /// string.
        /// </summary>
        public IHost DestinationHost => Collector?.TargetHost;
        public string ConfigName => Collector?.GetConfigurationName() ?? "";
        public DateTime Now => DateTime.Now;
        public DateTime UtcNow => DateTime.UtcNow;
        public string HistoryData { get; set; }
        public string AgentName { get; set; }
    }

    /// <summary>
    /// Email variant that adds the condition type and a sample quantity, and computes HistoryData
    /// instead of storing it.
    /// </summary>
    public class EmailAlertTemplateDataSource : AlertTemplateDataSource
    {
        public bool IsHtml { get; set; }
        public string AlertConditionType { get; }
        public int AlertConditionQuantity { get; }
        /// <summary>
        /// This declaration hides the base class property of the same name, so a value set through
        /// a base-typed reference is not seen here.
        /// </summary>
        public int ConditionFailedCount { get; set; }

        /// <summary>
        /// Declared new, so code reading HistoryData through an AlertTemplateDataSource reference
        /// gets the base's stored value, not this computed one. Each read here rebuilds the history
        /// from the collector.
        /// </summary>
        public new string HistoryData => IsHtml ? this.HtmlHistoryData() : this.TextHistoryData();

        public string AgentName { get; set; }

        public EmailAlertTemplateDataSource(AlertConditionConfig alertConditionConfig)
        {
            this.AlertConditionType = alertConditionConfig.ConditionType;
            // The quantity defaults to 3600 and is replaced by the ConfigData entry keyed by the
            // RouteChangedCondition type name when one is present; that entry is parsed as a float
            // and rounded to an int, so a stored 120.7 becomes 121.
            int defaultTraceTotal = 3600;
            if (alertConditionConfig.ConfigData[typeof(RouteChangedCondition).Name] != null)
            {
                defaultTraceTotal = Convert.ToInt32(float.Parse((alertConditionConfig.ConfigData[typeof(RouteChangedCondition).Name]).ToString()));
            }
            this.AlertConditionQuantity = defaultTraceTotal;
        }

        /// <summary>
        /// Copies action, collector, host and alert name from the default source and always selects
        /// HTML history. It reads defaultSource.Collector for the agent name: "Localhost" when
        /// HubSentinelID is zero or below, otherwise the sentinel name. ConditionFailedCount and
        /// HistoryData are not copied.
        /// </summary>
        public static EmailAlertTemplateDataSource Create(AlertTemplateDataSource defaultSource, AlertConditionConfig alertConditionConfig) => new EmailAlertTemplateDataSource(alertConditionConfig) {
            AlertAction = defaultSource.AlertAction,
            Collector = defaultSource.Collector,
            Host = defaultSource.Host,
            AlertName = defaultSource.AlertName,
            IsHtml = true,
            AgentName = defaultSource.Collector.HubSentinelID <= 0 ? "Localhost" : defaultSource.Collector.GetSentinelName()
        };

        private string HtmlHistoryData()
        {
            StringBuilder buffer = new StringBuilder();
            var dataSource = this.BuildDataSource();
            // PreviousRoute is filled only for a route-changed condition, so the second route
            // table appears only then.
            var routeChangedCondition = this.AlertAction.Alert.Condition as RouteChangedCondition;
            if (routeChangedCondition != null)
            {
                dataSource.PreviousRoute = routeChangedCondition.PreviousRoute;
            }
            // The order here fixes the layout: styles, heading, route tables, then the trace
            // table.
            AddHtmlTableStyles(ref buffer);
            AddHtmlHeader(ref buffer);
            AddHtmlRouteTable(ref buffer, dataSource);
            AddHtmlTraceData(ref buffer, dataSource);
            return buffer.ToString();
        }

        private string TextHistoryData()
        {
            StringBuilder buffer = new StringBuilder();
            var dataSource = this.BuildDataSource();
            var routeChangedCondition = this.AlertAction.Alert.Condition as RouteChangedCondition;
            var tracesForDisplay = dataSource.TracesForDisplay;

            // Text layout: two blank lines, then the current route under LastTrace with hop number
            // padded to 4 and address to 16 characters, then PreviousTrace for a route change.
            buffer.AppendLine();
            buffer.AppendLine();
            buffer.AppendLine("LastTrace");
            foreach (var host in dataSource.RouteHosts)
            {
                buffer.Append(host.Key.ToString().PadRight(4, ' '));
                buffer.Append(host.Value.IPAddress.ToString().PadRight(16, ' '));
                buffer.AppendLine(host.Value.HostName);
            }
            if (routeChangedCondition != null)
            {
                buffer.AppendLine("PreviousTrace");
                dataSource.PreviousRoute = routeChangedCondition.PreviousRoute;
                foreach (var host in dataSource.PreviousRoute.Hosts)
                {
                    buffer.Append(host.Key.ToString().PadRight(4, ' '));
                    buffer.Append(host.Value.IPAddress.ToString().PadRight(16, ' '));
                    buffer.AppendLine(host.Value.HostName);
                }
            }

            // Rows are kept only if no more than one hour older than the last row: with the last
            // at 10:00, a row at 09:00 prints and one at 08:59 is skipped. The header's hop count
            // comes from the first row.
            if (tracesForDisplay.Count > 0)
            {
                buffer.AppendLine();
                buffer.AppendLine(tracesForDisplay.First().TracesTextHeader());
                var newDate = tracesForDisplay.Last().TimeStamp;
                var oldDate = newDate.AddHours(-1);
                foreach (var trace in tracesForDisplay)
                {
                    if (trace.TimeStamp < oldDate)
                    {
                        continue;
                    }
                    buffer.AppendLine(trace.ToPrintString());
                }
            }

            return buffer.ToString();
        }

        /// <summary>
        /// One table row: a trace's time and one latency string per hop of the reference route, in
        /// hop order.
        /// </summary>
        private class TraceForDisplay
        {
            public TraceForDisplay(DateTime timeStamp)
            {
                this.TimeStamp = timeStamp;
                this.LatencyValues = new List<string>();
            }
            public DateTime TimeStamp { get; }
            public List<string> LatencyValues { get; }

            /// <summary>
            /// The time column is padded to 21 and each latency to 4 characters, so rows line up
            /// under TracesTextHeader.
            /// </summary>
            public string ToPrintString()
            {
                var buffer = new StringBuilder();
                buffer.Append(this.TimeStamp.ToLocalTime().ToString(System.Globalization.CultureInfo.InvariantCulture).PadRight(21, ' '));
                foreach (string latencyValue in LatencyValues)
                {
                    buffer.Append(latencyValue.PadRight(4, ' '));
                }

                return buffer.ToString();
            }

            public string ToHtml()
            {
                var buffer = new StringBuilder();
                buffer.AppendLine("\t\t<tr>");
                buffer.AppendLine($"\t\t\t<td>{this.TimeStamp.ToLocalTime().ToString(System.Globalization.CultureInfo.InvariantCulture)}</td>");
                foreach (string latencyValue in this.LatencyValues)
                {
                    buffer.AppendLine($"\t\t\t<td>{latencyValue}</td>");
                }
                buffer.AppendLine("\t\t</tr>");
                return buffer.ToString();
            }

            /// <summary>
            /// Header width follows this row's hop count: with three latencies it reads TimeStamp
            /// padded to 21, then 1, 2 and 3 each padded to 4.
            /// </summary>
            public string TracesTextHeader()
            {
                StringBuilder buffer = new StringBuilder();
                buffer.Append("TimeStamp".PadRight(21, ' '));
                for (int hop = 1; hop <= this.LatencyValues.Count; hop++)
                {
                    buffer.Append(hop.ToString().PadRight(4, ' '));
                }
                return buffer.ToString();
            }

            public string TracesHtmlHeader()
            {
                StringBuilder buffer = new StringBuilder();
                buffer
                    .AppendLine("\t\t<tr>")
                    .Append("\t\t<th data-label=\"Date\">");
                for (int hop = 1; hop <= this.LatencyValues.Count; hop++)
                {
                    buffer.Append($"<th data-label=\"Hop {hop}\">");
                }
                buffer.AppendLine("\t\t</tr>");
                return buffer.ToString();
            }
        }

        /// <summary>
        /// For each raw trace and each reference hop, finds the first hop in that trace's route
        /// that the reference hop's AllocateSolution accepts, and reads its latency by that hop's
        /// key. No match gives "*", a negative latency gives "--", and other values round to whole
        /// numbers, so 12.6 gives "13" and 12.5 gives "12". A null trace list yields an empty
        /// result, and routeHosts is enumerated only when there is a trace.
        /// </summary>
        private List<TraceForDisplay> BuildTracesForDisplay(RouteHosts routeHosts, IEnumerable<DirectoryHelper> rawTraces)
        {
            var tracesForDisplay = new List<TraceForDisplay>();
            var traces = rawTraces ?? new DirectoryHelper[0];
            foreach (var trace in traces)
            {
                var tFD = new TraceForDisplay(trace.TraceDatime);
                foreach (KeyValuePair<ushort, ReferenceContext> host in routeHosts)
                {
                    var firstHost = trace.NavigateCondition.Hosts.FirstOrDefault(s => host.Value.AllocateSolution(s.Value));
                    string latency;
                    if (firstHost.Equals(default(KeyValuePair<ushort, ReferenceContext>)))
                    {
                        latency = "*";
                    }
                    else
                    {
                        var latencyAsFloat = trace.HostLatencies[firstHost.Key];
                        var val = !(latencyAsFloat < 0) ? Math.Round(latencyAsFloat, 0).ToString(System.Globalization.CultureInfo.InvariantCulture) : "--";
                        latency = val;
                    }
                    tFD.LatencyValues.Add(latency);
                }
                tracesForDisplay.Add(tFD);
            }
            return tracesForDisplay;
        }

        /// <summary>
        /// The newest sample is the last item of the collector's ShowStore, and its hop list
        /// becomes the columns for every trace row. With no collector, LastSample, RouteHosts and
        /// the raw traces are all null, giving an empty trace list.
        /// </summary>
        private HistoryDataSet BuildDataSource()
        {
            var collector = this.Collector.GetCollector();
            var lastSample = (collector?.Entities.SampleSets.ShowStore.Reverse().FirstOrDefault());
            var routeHosts = lastSample?.NavigateCondition.Hosts;
            var rawTraces = this.GetTraceDataFromCollector(collector);
            return new HistoryDataSet
            {
                Collector = collector,
                LastSample = lastSample,
                RouteHosts = routeHosts,
                TracesForDisplay = this.BuildTracesForDisplay(routeHosts, rawTraces),
            };
        }
        /// <summary>
        /// A struct, so each Add method receives its own copy; PreviousRoute must be set before the
        /// copy is passed.
        /// </summary>
        private struct HistoryDataSet
        {
            public ContextEditor PreviousRoute;
            public ViewInvoker Collector;
            public DirectoryHelper LastSample;
            public RouteHosts RouteHosts;
            public List<TraceForDisplay> TracesForDisplay;
        }

        /// <summary>
        /// Returns null without a collector. For an UnreachableCondition the quantity is a span in
        /// seconds ending now, so 3600 fetches the last hour of samples; for any other type the
        /// quantity goes to GetSamples on its own.
        /// </summary>
        private IEnumerable<DirectoryHelper> GetTraceDataFromCollector(ViewInvoker collector)
        {
            if (collector == null)
            {
                return null;
            }
            // ToArray runs inside the lock on the collector's entities, so samples are copied out
            // before the lock is released.
            lock (collector.Entities)
            {
                if (this.AlertConditionType.Equals("UnreachableCondition"))
                {
                    var utcNow = DateTime.UtcNow;
                    var timeRange = new ContextHelper
                    {
                        Start = utcNow.AddSeconds(this.AlertConditionQuantity * -1).Ticks,
                        End = utcNow.Ticks
                    };
                    return collector.GetSamples(timeRange, 500000).ToArray();
                }
                else
                {
                    return collector.GetSamples(this.AlertConditionQuantity).ToArray();
                }
            }
        }

        private static void AddHtmlTraceData(ref StringBuilder buffer, HistoryDataSet dataSource)
        {
            // No trace rows means no trace table at all; unlike the text output, every row is
            // written, with no one-hour cut.
            if (dataSource.TracesForDisplay == null || dataSource.TracesForDisplay.Count == 0)
            {
                return;
            }
            buffer.AppendLine("<table>");
            buffer.AppendLine(dataSource.TracesForDisplay.First().TracesHtmlHeader());
            foreach (var trace in dataSource.TracesForDisplay)
            {
                buffer.AppendLine(trace.ToHtml());
            }
            buffer.AppendLine("</table>");
        }

        private static void AddHtmlRouteTable(ref StringBuilder buffer, HistoryDataSet dataSource)
        {
            // Current-route rows come from LastSample's hops, with address and preferred name
            // HTML-encoded; the text output uses HostName instead.
            if (dataSource.RouteHosts != null)
            {
                buffer.AppendLine("<table>");
                buffer.AppendLine("\t\t<tr>");
                buffer.AppendLine("<th>Hop</th><th>Address</th><th>Hostname</th>");
                buffer.AppendLine("\t\t</tr>");
                foreach (var host in dataSource.LastSample.NavigateCondition.Hosts)
                {
                    buffer.AppendLine($"<tr><td data-label='Hop'>{host.Key}</td><td data-label='Address'>{System.Net.WebUtility.HtmlEncode(host.Value.IPAddress.ToDisplayString())}</td><td data-label='Hostname'>{System.Net.WebUtility.HtmlEncode(host.Value.PreferredName)}</td>");
                }
            }
            buffer.AppendLine("</table>");
            if (dataSource.PreviousRoute != null)
            {
                buffer.AppendLine("<table>");
                buffer.AppendLine("\t\t<tr>");
                buffer.AppendLine("<th>Hop</th><th>Address</th><th>Hostname</th>");
                buffer.AppendLine("\t\t</tr>");
                foreach (var host in dataSource.PreviousRoute.Hosts)
                {
                    buffer.AppendLine($"<tr><td data-label='Hop'>{host.Key}</td><td data-label='Address'>{System.Net.WebUtility.HtmlEncode(host.Value.IPAddress.ToDisplayString())}</td><td data-label='Hostname'>{System.Net.WebUtility.HtmlEncode(host.Value.PreferredName)}</td>");
                }
            }
            buffer.AppendLine("</table>");
        }

        private static void AddHtmlHeader(ref StringBuilder buffer)
        {
            buffer.AppendLine("<h1>Route Changed Alert</h1>");
        }
        /// <summary>
        /// Tables are bordered by default. At 800 pixels wide or less, each row becomes a floating
        /// block and each cell is prefixed by its data-label, such as "Hop: 3".
        /// </summary>
        private static void AddHtmlTableStyles(ref StringBuilder buffer)
        {
            buffer.AppendLine("<style>");
            buffer.AppendLine("table, th, td { border: 1px solid black; border-collapse: collapse; padding: 1em; }");
            buffer.AppendLine("@media (min-width: 801px) { caption { caption-side: top; font-size: 1.5em; padding-bottom: .5em; } }");
            buffer.AppendLine("@media (max-width: 800px) { tr { display: block; float: left; } td { display: block; } td::before { content: attr(data-label) \": \";} tr:nth-child(odd) { clear: both; } }");
            buffer.AppendLine("</style>");
        }
    }
}
