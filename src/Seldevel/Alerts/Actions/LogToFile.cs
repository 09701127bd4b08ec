/*
 * Appends text entries rendered from templates to a log file whenever the alert fires.
 * PerformStart subscribes HardCollector_TraceCompleteEvent. When the trace is already complete,
 * PerformAction writes the entry at once; otherwise it records the trace date in
 * _triggeredSampleSets, and the trace-complete handler writes the entry later, ignoring any date
 * it does not find there. Each entry is built by filling a LogTemplateDataSource from the matching
 * sample set, then rendering LogFile into the path and EntryTemplate into the lines. A failed
 * append is retried up to three times.
 */
using System;
using CoreLib;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ComponentModel.DataAnnotations;
using System.Threading;
using Newtonsoft.Json.Linq;
using Utils;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts.Actions
{
    public class LogToFile : AlertAction
    {
        public LogToFile()
        {
        }

        /// <summary>
        /// Trace dates for which the action fired before the trace finished. PerformAction and the
        /// trace-complete handler share this list and lock on it, and each date is kept at most
        /// once.
        /// </summary>
        readonly List<DateTime> _triggeredSampleSets = new List<DateTime>();
        /// <summary>
        /// Used only for the 15 ms pause between write retries. WaitOne(15) returns after that
        /// timeout unless the event is signalled.
        /// </summary>
        ManualResetEvent waitEvent = new ManualResetEvent(false);
        /// <summary>
        /// RouteID of the sample set behind the last written entry. Because it starts at -1, the
        /// first such entry gets RouteChanged true unless its RouteID is itself -1.
        /// </summary>
        long lastRouteID = -1;

        /// <summary>
        /// TypeID *must* correspond to the strings used in the UI's load/save routines for alerts.
        /// Was historically used as a descriminator for derivatives vs. serialization classnames, 
        /// but we now rely on strongly defined reflected types
        /// </summary>
        public override string TypeID
        {
            get { return "LogToFile"; }
        }

        public override string TypeName
        {
            get { return "Log To File"; }
        }

        [Setting()]
        public string LogFile { get; set; }

        /// <summary>
        /// The default entry prints, only when RouteChanged is set, one tab-separated Hop,
        /// IPAddress and Hostname line per route host followed by a blank line. It then always
        /// prints Now followed by each hop latency and a comma-tab.
        /// </summary>
        [Setting("{{#if RouteChanged}}\n" +
	        "\t{{#each Route}}\n" +
		    "\t{{Hop}}\t{{IPAddress}}\t{{Hostname}}{{/each}}\n\n" +
		    "{{/if}}" +
	        "{{Now}},\t{{#each HopLatencies}}{{this}},\t{{/each}}", notMaxiOnly: true)]
        public string EntryTemplate { get; set; }

        [Setting("{{Host.PreferredName}}", notMaxiOnly: true)]
        public string DefaultLogFileName { get; set; }

        /// <summary>
        /// The handler is added here and removed in PerformStop. Without that matching removal, the
        /// handler would go on writing entries after the action stops.
        /// </summary>
        protected override void PerformStart()
        {
            // note: we are *wiring*, not assigning, in case the Alert code implements multicast.
            Collector.HardCollector.TraceCompleteEvent
                +=HardCollector_TraceCompleteEvent;
        }

        protected override void PerformStop()
        {
            // note: we are *unwiring*, not unassigning, in case the Alert code implements multicast.
            Collector.HardCollector.TraceCompleteEvent
                -= HardCollector_TraceCompleteEvent;
        }

        /// <summary>
        /// Renders and sanitizes the LogFile template, then creates the containing directory so the
        /// later append does not fail on a missing folder. Directory.CreateDirectory does nothing
        /// if the folder already exists.
        /// </summary>
        string GetTemplatedFilePath(AlertTemplateDataSource dataSource)
        {
            var path = PathSanitizer.Sanitize(RenderTemplateFilePath(this.LogFile, dataSource), null, true);
            var dirInfo = Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }

        IEnumerable<string> GetTemplatedEntryLines(LogTemplateDataSource dataSource)
        {
            var templatedEntry = RenderTemplate(this.EntryTemplate, dataSource);
            // Splits on '\n' and '\r' separately, so "a\r\nb" yields "a", "", "b", and the
            // template's "\n\n" yields an empty element that becomes a blank line in the file.
            return templatedEntry.Split(new[] { '\n', '\r' });
        }

        private void AddTraceDataToTemplateSource(LogTemplateDataSource dataSource,
            DirectoryHelper sampleSet)
        {
            dataSource.TraceStarted = sampleSet.TraceDatime;

            // Adds one RouteHost per host entry, with the key as the hop number. IPAddress.None is
            // rendered as an empty string.
            foreach (var host in sampleSet.NavigateCondition.Hosts)
            {
                dataSource.Route.Add(new RouteHost()
                {
                    Hop = host.Key,
                    Hostname = host.Value.PreferredName,
                    IPAddress = host.Value.IPAddress.Equals(IPAddress.None) ? "" : host.Value.IPAddress.ToString()
                });
            }

            foreach (var hopLatency in sampleSet.HostLatencies)
            {
                // Non-negative latencies are rounded to two decimals, so 12.3456 becomes "12.35".
                // A negative value equal to LatencyValue.Lost prints "--", and any other negative
                // value prints an empty field.
                if (hopLatency.Value >= 0)
                {
                    dataSource.HopLatencies.Add(Math.Round(hopLatency.Value, 2).ToString());
                }
                else if (hopLatency.Value == LatencyValue.Lost)
                {
                    dataSource.HopLatencies.Add("--");
                }
                else
                {
                    dataSource.HopLatencies.Add("");
                }
            }
        }

        LogTemplateDataSource CreateLogTemplateDataSource(DirectoryHelper sampleSet)
        {
            // Copies four fields of the default data source into the derived one. With a null
            // sampleSet, Route and HopLatencies stay empty and TraceStarted keeps its default
            // value.
            var baseSource = CreateDefaultTemplateDataSource();

            var dataSource = new LogTemplateDataSource
            {
                AlertAction = baseSource.AlertAction,
                Collector = baseSource.Collector,
                Host = baseSource.Host,
                AlertName = baseSource.AlertName,
            };

            if (sampleSet != null)
            {
                AddTraceDataToTemplateSource(dataSource, sampleSet);
            }

            return dataSource;
        }

        /// <summary>
        /// Tests the alert; writes to log file (if any)
        /// </summary>
        public override string PerformTestAlert()
        {
            dynamic result = new JObject();

            var overAllCollector = Collector.HardCollector;

            // shouldn't be possible in the use model of this UI...
            if (overAllCollector == null)
                throw new Exception("No hard collector running");

            // find last complete sample set
            var sampleSet = overAllCollector.Entities.SampleSets.ShowStore
                .Reverse()
                .FirstOrDefault(t => t.IsComplete);

            // sampleSet is null when no complete sample set exists, and the entry is then rendered
            // without trace data. The test never updates lastRouteID.
            var dataSource = CreateLogTemplateDataSource(sampleSet);
            dataSource.RouteChanged = true; // force print out of route

            // return file path and entry
            try
            {
                // Failures while rendering the path, creating the directory or appending are
                // caught and reported in "message" instead of thrown. If the failure happens
                // before filePath is set, filePath is left out.
                var logFilePath = GetTemplatedFilePath(dataSource);
                var entryLines = GetTemplatedEntryLines(dataSource);

                result["filePath"] = WindowQueue.NavigateCondition(logFilePath);
                result["message"] = WindowQueue.NavigateCondition(String.Join(System.Environment.NewLine, entryLines));

                var stringList = new List<string>(entryLines);
                // Only the file receives the prefix line ahead of the entry. The returned message
                // holds the plain entry.
                stringList.Insert(0, "(Test results) ");

                File.AppendAllLines(logFilePath, stringList, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                result["message"] = WindowQueue.NavigateCondition(ex.Message);
            }


            return result.ToString();
        }

        /// <summary>
        /// Async trigger behavior
        /// </summary>
        public override void PerformAction(AlertEvaluationState state, bool didChange, ITraceEventArgs traceEventArgs)
        {
            // A completed trace can be logged now. An unfinished one is deferred until its
            // trace-complete event arrives.
            if (traceEventArgs.TraceComplete)
            {
                WriteLogEntry(traceEventArgs);
            }
            else 
            {
                lock(this._triggeredSampleSets)
                {
                    // ensure no duplication
                    _triggeredSampleSets.Remove(traceEventArgs.TraceDate);
                    _triggeredSampleSets.Add(traceEventArgs.TraceDate);
                }
            }

            // Set on both the immediate and the deferred path, using the default data source,
            // which carries no trace fields.
            LastPerformResultDescription = "Log entry written to " + GetTemplatedFilePath(CreateDefaultTemplateDataSource());
        }

        private void HardCollector_TraceCompleteEvent(ITraceEventArgs traceEventArgs)
        {
            lock(this._triggeredSampleSets)
            {
                // Remove returns false for dates this action never recorded. The lock covers only
                // this check, and the write runs outside it.
                if(!this._triggeredSampleSets.Remove(traceEventArgs.TraceDate))
                {
                    // this wasn't triggered by us, so skip it
                    return;
                }
            }

            WriteLogEntry(traceEventArgs);
        }

        private void WriteLogEntry(ITraceEventArgs traceEventArgs)
        {
            var overAllCollector = Collector.HardCollector;

            // find the sample set of this trace
            var sampleSet = overAllCollector.Entities.SampleSets.ShowStore
                .Reverse()
                .FirstOrDefault(t => t.TraceDatime.EqualsNotStrict(traceEventArgs.TraceDate));

            // The sample set comes from the newest entry whose TraceDatime matches according to
            // EqualsNotStrict, and it may be null.
            var dataSource = CreateLogTemplateDataSource(sampleSet);
            if(sampleSet != null)
            {
                // Only entries that have a sample set update lastRouteID, so RouteChanged compares
                // against the last written route.
                dataSource.RouteChanged = sampleSet.NavigateCondition.RouteID != lastRouteID;
                lastRouteID = sampleSet.NavigateCondition.RouteID;
            }

            var logFilePath = GetTemplatedFilePath(dataSource);
            var entryLines = GetTemplatedEntryLines(dataSource);

            Exception exceptionReturned = null;
            bool succeeded = false;
            // Up to three attempts, with a break on success. For example, two failures followed by
            // a success leave succeeded true and report nothing. Three failures report the last
            // exception.
            for(int counter = 0; counter < 3; counter++)
            {
                try
                {
                    File.AppendAllLines(logFilePath, entryLines, Encoding.UTF8);
                    succeeded = true;
                }
                catch (Exception ex)
                {
                    exceptionReturned = ex;
                    var sleepCancelled = waitEvent.WaitOne(15);
                    continue;
                }

                break;
            }

            if (!succeeded && exceptionReturned != null)
            {
                TriggerContextException(exceptionReturned);
            }
        }

        /// <summary>
        /// One row for the template's {{#each Route}} block.
        /// </summary>
        private class RouteHost
        {
            public RouteHost() { }

            public int Hop { get; set; }
            public string IPAddress { get; set; }
            public string Hostname { get; set; }
        }

        /// <summary>
        /// Extends the base data source with Route, HopLatencies, RouteChanged and TraceStarted,
        /// the fields that EntryTemplate refers to.
        /// </summary>
        class LogTemplateDataSource : AlertTemplateDataSource
        {
            public List<RouteHost> Route { get; } = new List<RouteHost>();
            public List<string> HopLatencies { get; } = new List<string>();

            public LogTemplateDataSource()
            {
            }

            public bool RouteChanged { get; set; }
            public DateTime TraceStarted { get; set; }
        }
    }
}
