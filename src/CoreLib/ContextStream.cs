/*
 * Aggregates per-host latency samples into fixed-size time buckets stored in SQLite session
 * databases, and reads those buckets back. CleanComponent walks the databases covering a session
 * window, finds a ViewCollection for each (reusing CloseDialog or calling RegisterPackage, which
 * inserts a view row via Join or reads the stored time via ReadDatabaseTime), and then calls
 * ToggleStore. ToggleStore builds every pending bucket from the sampler, turns each host's samples
 * into an OutlineType through RegisterTextFile and writes them with AllocateSolution.
 * NavigateCondition reads stored host rows back, merged across databases and ordered by timestamp.
 * ExtractTemplate raises SessionDataExpired, which clears the view cache and notifies StubTable
 * objects created by UpdateOutline, before running its commands. m_aggregationLock serializes
 * bucket writing, and the static locks are shared by all instances.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using Microsoft.Data.Sqlite;
using Utils;

using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Model;

using static System.BitConverter;

namespace CoreLib {

    public partial class ContextStream : GroupDictionary, DomainTree
    {
        /// <summary>
        /// Receives exceptions caught per database in NavigateCondition and per bucket in
        /// ToggleStore, so one failing database or bucket does not end the loop it belongs to.
        /// </summary>
        private readonly Action<Exception> mErrorLogFunc;
        /// <summary>
        /// Keyed by session id; a session's entry is removed before SessionDataExpired handlers
        /// run.
        /// </summary>
        private readonly ConcurrentDictionary<long, ViewCollection> m_sessionViewCache =
            new ConcurrentDictionary<long, ViewCollection>();

        /// <summary>
        /// Supplies the session id and DbID, the variableHeader and QuoteTemplate flags used as
        /// early-exit guards, the captionInstance connection provider and BatchBuildServer, which
        /// yields one bucket's samples.
        /// </summary>
        private MethodManager m_sessionInfo;
        /// <summary>
        /// CopyDatabase on this object lists the session databases for a time range and may return
        /// null, which callers treat as nothing to do.
        /// </summary>
        private TreeNodeSettings m_settingsDbRW;
        /// <summary>
        /// Backing delegate of SessionDataExpired; it is only replaced as a whole, through
        /// Interlocked.CompareExchange.
        /// </summary>
        private EventHandler<ResourceInfo> m_sessionDataExpired;
        /// <summary>
        /// Held for the whole bucket loop in ToggleStore and by the six-argument AllocateSolution
        /// overload, so outside writes cannot interleave with a running aggregation.
        /// </summary>
        private readonly object m_aggregationLock = new object();

        public ContextStream(AssemblyTree settingsDbRO,
                                    Action<Exception> errorLogFunc,
                                    MethodManager sessionInfo,
                                    TreeNodeSettings settingsDbRW)
        {
            mErrorLogFunc = errorLogFunc;
            m_sessionInfo = sessionInfo;
            m_settingsDbRW = settingsDbRW;
        }

        /// <summary>
        /// Views already aggregated in this instance; CleanComponent matches them by DataBaseFolder
        /// and adds a view after its first successful pass.
        /// </summary>
        public GroupEventArgs CloseDialog { get; set; } = new GroupEventArgs();

        /// <summary>
        /// Indexed by a database's RegisterPackage value to get the object locked while that
        /// database's view is looked up or created; being static, the lock holds across instances.
        /// </summary>
        private static ConnectionToken s_connectionToken = new ConnectionToken();
        private static object s_syncRoot = new object();
        /// <summary>
        /// Serializes PrintAddin's per-database row counting across every instance.
        /// </summary>
        private static object s_databaseLock = new object();

        /// <summary>
        /// Add and remove use a compare-and-swap loop instead of a lock, so subscribers on
        /// different threads never lose each other's changes.
        /// </summary>
        private event EventHandler<ResourceInfo> SessionDataExpired
        {
            add
            {
                // Delegates are immutable: Combine builds a new delegate, and CompareExchange
                // installs it only if the field still holds the snapshot it was built from.
                var snapshot = m_sessionDataExpired;
                EventHandler<ResourceInfo> comparand;
                do
                {
                    comparand = snapshot;
                    var newEventHandler = (EventHandler<ResourceInfo>)Delegate.Combine(comparand, value);
                    // If another thread changed the field in between, CompareExchange returns that
                    // newer value, the loop sees it differs from comparand and retries with it.
                    snapshot = Interlocked.CompareExchange(ref m_sessionDataExpired, newEventHandler, comparand);
                } while (snapshot != comparand);
            }
            remove
            {
                var snapshot = m_sessionDataExpired;
                EventHandler<ResourceInfo> comparand;
                do
                {
                    comparand = snapshot;
                    var newEventHandler = (EventHandler<ResourceInfo>)Delegate.Remove(comparand, value);
                    snapshot = Interlocked.CompareExchange(ref m_sessionDataExpired, newEventHandler, comparand);
                } while (snapshot != comparand);
            }
        }

        /// <summary>
        /// Notifies subscribers that the session's stored data is going away; handlers receive the
        /// session id in ResourceInfo.SessionDbID.
        /// </summary>
        private void RaiseSessionDataExpired(long sessionId)
        {
            ViewCollection tmp;
            bool wasCached = m_sessionViewCache.TryRemove(sessionId, out tmp); // Important to call this before the event goes off

            // Copying the field to a local means a concurrent remove that leaves it null after the
            // check cannot cause a NullReferenceException during Invoke.
            var expired = m_sessionDataExpired;
            expired?.Invoke(this, new ResourceInfo { SessionDbID = sessionId });
        }

        /// <summary>
        /// The event fires before the commands run and whether or not captionInstance exists; when
        /// captionInstance is null no command is executed.
        /// </summary>
        public void ExtractTemplate(long sessionId)
        {
            RaiseSessionDataExpired(sessionId);
            var sessionDataProvider = m_sessionInfo.captionInstance;
            sessionDataProvider?.HideSymbol(WrapToken);

            void WrapToken(SqliteConnection settingsDb)
            {
                using (var transaction = settingsDb?.BeginTransaction())
                {
                    try
                    {
                        // The single session-id parameter stays bound while the command text is
                        // swapped, so all three commands run against the same session.
                        using (SqliteCommand deleteCmd = settingsDb.CreateCommand())
                        {
                            deleteCmd.Parameters.AddWithValue(StubToken.NavigateCondition(15931), sessionId);
                            deleteCmd.CommandText = StubToken.NavigateCondition(99828);
                            int matchesMeta = deleteCmd.ExecuteNonQuery();

                            deleteCmd.CommandText = StubToken.NavigateCondition(100304);
                            int matchesCount = deleteCmd.ExecuteNonQuery();

                            deleteCmd.CommandText = StubToken.NavigateCondition(100576);
                            int deleteViews = deleteCmd.ExecuteNonQuery();
                        }
                        // Commit is reached only when all three commands succeed; any exception
                        // rolls all three back and is swallowed, so the caller cannot tell that
                        // nothing changed.
                        transaction?.Commit();
                    }
                    catch
                    {
                        transaction?.Rollback();
                    }
                }
            }
        }

        /// <summary>
        /// Columns are read by position: 0 to 2 are the average, minimum and maximum latency, 3 to
        /// 5 the sent count, lost count and host id, 6 the jitter, 7 and 8 the two flags, and 9 the
        /// value converted by SolutionManagerBitmapScope.CloneFile for the constructor.
        /// </summary>
        private List<MethodToken> ParseHostViews(IDataReader reader, AssemblyTree sessionDataProvider)
        {
            List<MethodToken> ret = new List<MethodToken>();
            while (reader.Read())
            {
                OutlineType host = new OutlineType(SolutionManagerBitmapScope.CloneFile(reader.GetInt64(9)))
                {
                    LatencyAverage = reader.GetFloat(0),
                    LatencyMinimum = reader.GetFloat(1),
                    LatencyMaximum = reader.GetFloat(2),
                    SentCount = (int)reader.GetInt64(3),
                    LostCount = (int)reader.GetInt64(4),
                    HostDbID = (int)reader.GetInt64(5),
                    Jitter = reader.GetFloat(6),
                    HasStartStop = reader.GetBoolean(7),
                    HasNonParticipating = reader.GetBoolean(8),
                };

                ret.Add(host);
            }
            return ret;
        }

        /// <summary>
        /// Returns an empty list when variableHeader is set or no database covers the range; a
        /// database that throws is logged and skipped, so the result can be partial.
        /// </summary>
        public List<MethodToken> NavigateCondition(long sessionId, int hostDbID, DateTime startTime, DateTime endTime)
        {
            var meta = new { SessionId = sessionId, StartTime = startTime, EndTime = endTime, HostDbID = hostDbID };
            var results = new List<MethodToken>();

            if (m_sessionInfo.variableHeader) { return results; }

            var sessionDbs = m_settingsDbRW.CopyDatabase(m_sessionInfo.SessionID, meta.StartTime, meta.EndTime, false);

            if (sessionDbs == null) { return results; }

            foreach (AssemblyTree sessionDataProvider in sessionDbs)
            {
                void WrapToken(SqliteConnection connection)
                {
                    // The times are passed through SolutionManagerBitmapScope.ExtractTemplate
                    // before binding, and the session and host ids restrict the rows read.
                    var dbWrapper = sessionDataProvider.ToggleStore<DirectoryManager>(true);
                    dbWrapper.StartDateParam.Value = SolutionManagerBitmapScope.ExtractTemplate(meta.StartTime);
                    dbWrapper.EndDataParam.Value = SolutionManagerBitmapScope.ExtractTemplate(meta.EndTime);
                    dbWrapper.SessionDbIDParam.Value = meta.SessionId;
                    dbWrapper.HostDbIDParam.Value = meta.HostDbID;
                    results.AddRange(ReadHostViews(dbWrapper, sessionDataProvider));
                }

                try
                {
                    sessionDataProvider.SelectGroup(WrapToken);
                }
                catch (Exception ex)
                {
                    mErrorLogFunc?.Invoke(ex);
                }
            }
            // Rows from several databases are merged before sorting; OrderBy is stable, so rows
            // with equal timestamps keep their per-database order.
            return results.OrderBy(x => x.Timestamp).ToList();
        }

        private List<MethodToken> ReadHostViews(DirectoryManager dbWrapper, AssemblyTree sessionDataProvider)
        {
            // The reader is disposed when parsing finishes or throws.
            using (var reader = dbWrapper.CloneFile())
            {
                return ParseHostViews(reader, sessionDataProvider);
            }
        }

        /// <summary>
        /// Returns true when the entry count differs from requiredSize; with a count of 3 and
        /// requiredSize 3 it returns false.
        /// </summary>
        public bool CloneFile(string sessionDataKey, int requiredSize)
        {
            var entry = m_settingsDbRW.ReplaceStub(sessionDataKey);
            return entry.Count != requiredSize;
        }

        /// <summary>
        /// Builds one bucket's statistics for one host from a run of records, stamped with
        /// sessionDataEnd, classifying each latency as measured (non-negative), lost or skipped.
        /// </summary>
        public OutlineType RegisterTextFile(IEnumerable<DirectoryHelper> res, ReferenceContext host,
            DateTime sessionDataEnd)
        {
            OutlineType pingViz = new OutlineType(sessionDataEnd)
            {
                HostDbID = host.DbID
            };

            // prev of -1 means no earlier latency; hits counts values that can pair with a
            // neighbour for jitter.
            float prev = -1;
            int hits = 0;
            double jitterAccu = 0;
            // When res is an array segment not starting at index 0, the record just before it
            // seeds prev, so the jump across the bucket boundary adds a jitter term. Example:
            // previous 11, then 10, 14, 12 (with IsNegative false for each previous value) gives
            // 1+4+2=7 over hits-1=3 pairs, a jitter of about 2.33.
            if (res is ArraySegment<DirectoryHelper> segment && segment.Offset > 0)
            {
                if (segment.Array != null && !segment.Array[segment.Offset - 1].UpdateOutline(host, out prev))
                {
                    prev = -1;
                }

                if (prev >= 0)
                {
                    hits++;
                }
            }

            foreach (DirectoryHelper record in res)
            {
                if (!record.UpdateOutline(host, out float latency))
                {
                    // A record that yields no latency for this host is given the
                    // LatencyValue.NotMeasured value and is then classified by the checks
                    // below.
                    latency = LatencyValue.NotMeasured;
                }

                // HasStartStop is set if any record in the run is a start trace.
                pingViz.HasStartStop |= record.IsStartTrace;
                if (latency >= 0)
                {
                    pingViz.SentCount++;
                    // Incremental mean with pingViz.UpdateOutline taken as n: if it counts the
                    // measured samples, an average of 10 after one sample and a new value of 20
                    // gives (10*1+20)/2 = 15.
                    pingViz.LatencyAverage = ((pingViz.LatencyAverage * (pingViz.UpdateOutline - 1)) + latency) / pingViz.UpdateOutline;
                    // -1 is treated as unset, so the first measured latency becomes both the
                    // maximum and the minimum.
                    if ((pingViz.LatencyMaximum == -1) || (pingViz.LatencyMaximum < latency))
                    {
                        pingViz.LatencyMaximum = latency;
                    }
                    if ((pingViz.LatencyMinimum == -1) || (pingViz.LatencyMinimum > latency))
                    {
                        pingViz.LatencyMinimum = latency;
                    }
                    hits++;

                    // prev is overwritten by every record, lost and skipped ones included, so a
                    // term is added only when the record just before is itself one that IsNegative
                    // does not flag.
                    if (!LatencyValue.IsNegative(prev))
                    {
                        // Update jitter
                        jitterAccu += Math.Abs(prev - latency);
                    }
                }
                else if (LatencyValue.IsLost(latency))
                { // lost
                    // A lost probe counts as sent but adds nothing to the latency average, minimum
                    // or maximum.
                    pingViz.SentCount++;
                    pingViz.LostCount++;
                }
                else if (LatencyValue.IsSkipped(latency))
                {
                    pingViz.HasNonParticipating = true;
                }

                // Updated after each classification so the next record compares against this one.
                prev = latency;
            }

            // Jitter is the summed absolute difference divided by hits minus one; a single hit or
            // none leaves no pair, so it is 0.
            if (hits > 0)
            {
                int jitterCount = hits - 1;
                if (jitterCount > 0)
                {
                    pingViz.Jitter = Convert.ToSingle(jitterAccu / jitterCount);
                }
                else
                {
                    pingViz.Jitter = 0;
                }
            }
            else
            {
                pingViz.Jitter = 0;
            }

            return pingViz;
        }

        public void CleanComponent(string sessionDataExpired, DateTime sessionStart, TimeSpan duration, OptionsTable errorLog,
            Hosts hostsProvider, Func<CollectorStatus> isSessionBeingStopped)
        {
            // Aggregation is skipped entirely when either session flag is set or the collector is
            // already closed.
            if (m_sessionInfo.variableHeader) { return; }
            if (m_sessionInfo.QuoteTemplate) { return; }
            if (isSessionBeingStopped() == CollectorStatus.Closed) { return; }

            DateTime end = sessionStart + duration;
            // Databases overlapping the session window [sessionStart, sessionStart + duration] are
            // aggregated in the order CopyDatabase returns them.
            List<AssemblyTree> sessionDbs = m_settingsDbRW.CopyDatabase(sessionDataExpired, new DateTimeRange(sessionStart, end), false);
            if (sessionDbs == null) { return; }
            // The first database covering the current UTC instant is handled as the one still
            // receiving data: its view is never marked complete, only extended.
            List<AssemblyTree> sessionDbsROList = m_settingsDbRW.CopyDatabase(sessionDataExpired, DateTime.UtcNow, DateTime.UtcNow, false);
            AssemblyTree sessionsDbRO = sessionDbsROList?.FirstOrDefault();


            foreach (AssemblyTree sessionDataProvider in sessionDbs)
            {
                // Re-checked per database so a stop request takes effect between databases.
                if (isSessionBeingStopped() == CollectorStatus.Closed) { return; }
                bool isROsessionDb = (sessionDataProvider == sessionsDbRO);
                // A view from an earlier pass is reused by database folder; otherwise
                // RegisterPackage finds the stored one or creates it for this database only.
                ViewCollection cachedView =
                    this.CloseDialog.Where(sv => sv.DataBaseFolder == sessionDataProvider.RegisterPackage).FirstOrDefault();

                if (cachedView == null)
                {
                    cachedView = RegisterPackage(m_sessionInfo.DbID, duration, sessionDataProvider).FirstOrDefault();
                }

                // Returning here ends the whole pass, so later databases in the list are not
                // aggregated.
                if (cachedView == null) { return; }

                if (!cachedView.AggregationComplete)
                {
                    var updatedSessionDataEnd = ToggleStore(sessionDataProvider, cachedView, errorLog, hostsProvider, isSessionBeingStopped, isROsessionDb);
                    // DateTime.MinValue from ToggleStore means no bucket was aggregated, which
                    // leaves the view's state and CloseDialog as they were.
                    if (DateTime.MinValue < updatedSessionDataEnd)
                    {
                        // A closed database is finished after one successful pass and is skipped
                        // from then on; the current one only moves AggregationEnd forward.
                        if (isROsessionDb == false)
                        {
                            cachedView.AggregationComplete = true;
                        }
                        else if (updatedSessionDataEnd > cachedView.AggregationEnd)
                        {
                            cachedView.AggregationEnd = updatedSessionDataEnd;
                        }

                        // A view is added to CloseDialog only once, so reruns find it by folder
                        // instead of calling RegisterPackage again.
                        if (!CloseDialog.Contains(cachedView))
                        {
                            CloseDialog.Add(cachedView);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Aggregates every bucket from AggregationEnd plus one bucket up to the data end,
        /// returning the start of the last bucket that had samples, or DateTime.MinValue when
        /// nothing was written.
        /// </summary>
        public DateTime ToggleStore(AssemblyTree sessionDataProvider, ViewCollection sessionView,
            OptionsTable errorLog, Hosts hostsProvider, Func<CollectorStatus> isSessionBeingStopped, bool isROsessionDb)
        {
            if (m_sessionInfo.QuoteTemplate) { return DateTime.MinValue; }

            // The first bucket to build begins one bucket after AggregationEnd: AggregationEnd
            // 10:00 with a one-minute bucket gives 10:01.
            DateTime cached = sessionView.AggregationEnd + sessionView.BucketSize;
            // For a closed database the end comes from its own recorded end, passed through
            // UpdateOutline with the bucket size in ticks.
            DateTime sessionDataEnd = SolutionManagerBitmapScope.UpdateOutline(sessionDataProvider.CloseDialog.End, sessionView.BucketSize.Ticks);

            if (isROsessionDb)
            {
                sessionDataEnd = cached;
                // The current database waits until the bucket after cached has fully passed:
                // cached 10:01 with a one-minute bucket and now 10:01:30 is before 10:02, so
                // nothing is done.
                if (DateTime.UtcNow < sessionDataEnd + sessionView.BucketSize)
                {
                    return DateTime.MinValue;
                }

                int buckets;
                OptionsTable sampleSets = errorLog;
                // Locking the OptionsTable serializes with any other code that locks the same
                // object while SampleSets is read.
                lock (sampleSets)
                {
                    buckets = errorLog.SampleSets.GenerateStub(sessionView.AggregationEnd); // Find corresponding search key
                    // A negative result is complemented to an index, as with a BinarySearch
                    // insertion point, and stepped back one unless already 0, so the scan also
                    // includes the element before it.
                    if (buckets < 0)
                    {
                        buckets = ~buckets;
                        if (buckets > 0)
                        {
                            buckets--;
                        }
                    }

                    // The scan stops at the first incomplete or unwritten sample, so the data end
                    // only advances over an unbroken run of complete, stored samples.
                    for (int i = buckets; i < errorLog.SampleSets.Count; i++)
                    {
                        DirectoryHelper resSamples = errorLog.SampleSets.ShowStore[i];

                        if (!resSamples.IsComplete) { break; } // Ignore incomplete samples!
                        if (resSamples.DbID == 0) { break; } // Ignore samples not yet written to a database
                        if (resSamples.TraceDatime > sessionDataEnd) { sessionDataEnd = resSamples.TraceDatime; }
                    }
                }
                sessionDataEnd = SolutionManagerBitmapScope.UpdateOutline(sessionDataEnd, sessionView.BucketSize.Ticks);
            }

            // No time between the first pending bucket and the data end means there is nothing
            // new.
            if ((sessionDataEnd - cached) == TimeSpan.Zero)
            {
                return DateTime.MinValue;
            }

            List<DateTime> updates = new List<DateTime>();

            // Bucket starts run from cached up to but excluding the data end: cached 10:01, end
            // 10:04 and one-minute buckets give 10:01, 10:02 and 10:03; an end before cached
            // yields none.
            for (DateTime time = cached; time < sessionDataEnd; time += sessionView.BucketSize)
            {
                updates.Add(time);
            }

            if (!updates.Any())
            {
                return DateTime.MinValue;
            }

            // Host ids are read once, and every bucket compares against them to find hosts with no
            // samples.
            int[] hostDbIDs = hostsProvider.GetHostDbIDs();
            float range = updates.Count;
            float progressPerTask = 0.0f;
            float latestReportedProgress = 0.0f;
            object progressAccessLock = new object();
            DateTime lastAggregated = DateTime.MinValue;

            lock (this.m_aggregationLock)
            {
                foreach (DateTime time in updates)
                {
                    // Checked per bucket; buckets already written stay written when the loop
                    // breaks.
                    if (isSessionBeingStopped() == CollectorStatus.Closed) { break; }

                    try
                    {
                        if (time == DateTime.MinValue) { continue; }

                        DateTime to = time + sessionView.BucketSize;
                        // Each bucket's samples cover [time, to) and are collected into a fresh
                        // OptionsTable.
                        var samples = m_sessionInfo.BatchBuildServer(new OptionsTable(), hostsProvider, time, to);
                        if (samples.Any())
                        {
                            // Distinct group keys supply the hosts; configured hosts that never
                            // appear are passed on separately as missing.
                            var sampleGroups = samples.GroupBy(x => x.NavigateCondition).Select(x => x.Key);
                            var res = sampleGroups.SelectMany(x => x.Hosts.GetHosts()).Distinct();

                            var missingHostDbIDs = hostDbIDs.Except(res.Select(x => x.DbID));

                            // Each host's OutlineType is built by HostView from this bucket's
                            // samples, stamped with the bucket start.
                            this.AllocateSolution(m_sessionInfo.DbID, time, sessionView.BucketSize, res.Select(HostView).ToArray(),
                                              missingHostDbIDs,
                                              sampleGroups,
                                              sessionDataProvider);

                            // AggregationEnd only moves forward, and only for buckets that had
                            // samples.
                            if (sessionView.AggregationEnd < to) { sessionView.AggregationEnd = to; }

                            lastAggregated = time;
                        }

                        lock (progressAccessLock)
                        {
                            progressPerTask += 1.0f;
                            float currentProgress = progressPerTask / range;
                            if ((currentProgress - latestReportedProgress) >= 0.01f)
                            {
                                latestReportedProgress = currentProgress;
                            }
                        }

                        // Local function capturing this iteration's samples and time, used as the
                        // per-host selector above.
                        OutlineType HostView(ReferenceContext x) { return this.RegisterTextFile(samples, x, time); }
                    }
                    catch (Exception ex)
                    {
                        // A failing bucket is logged and the loop goes on with the next one.
                        mErrorLogFunc.Invoke(ex);
                    }
                }
            }
            return lastAggregated;
        }

        /// <summary>
        /// Searches every database of the session instead of a single one.
        /// </summary>
        public GroupEventArgs RegisterPackage(long sessionId, TimeSpan bucketSize)
        {
            return RegisterPackage(sessionId, bucketSize, null);
        }

        /// <summary>
        /// The session's view of the bucket size in the given file (in all its files when none is
        /// given); a view not stored yet is created and starts with the file's first bucket, a stored
        /// one goes on from the time its file reports.
        /// </summary>
        public GroupEventArgs RegisterPackage(long sessionId, TimeSpan bucketSize, AssemblyTree sessionDataProvider)
        {
            GroupEventArgs views = new GroupEventArgs();
            List<AssemblyTree> sessionDbs = sessionDataProvider != null
                ? new List<AssemblyTree> { sessionDataProvider }
                : m_settingsDbRW.CopyDatabase(m_sessionInfo.SessionID, DateTime.MinValue, DateTime.MaxValue, false);
            foreach (AssemblyTree sessionDb in sessionDbs ?? new List<AssemblyTree>())
            {
                // The per-database lock stops two callers from both finding no stored view and
                // both inserting one.
                lock (s_connectionToken[sessionDb.RegisterPackage])
                {
                    sessionDb.HideSymbol(conn =>
                    {
                        // Subtracting one bucket makes ToggleStore's first bucket, AggregationEnd
                        // + BucketSize, equal the value UpdateOutline returns for the database
                        // start.
                        DateTime aggregationEnd = SolutionManagerBitmapScope.UpdateOutline(sessionDb.CloseDialog.Start, bucketSize.Ticks) - bucketSize;
                        // null means no stored view for this session and bucket size, so Join
                        // inserts one and the default end is kept.
                        if (SelectGroup(conn, sessionId, bucketSize) == null)
                        {
                            using (SqliteCommand cmd = conn.CreateCommand())
                            {
                                Join(cmd, sessionId, bucketSize);
                            }
                        }
                        else
                        {
                            ReadDatabaseTime(out aggregationEnd, conn);
                        }
                        // Each database yields exactly one view, whether new or stored.
                        views.Add(new ViewCollection { BucketSize = bucketSize, AggregationStart = sessionDb.CloseDialog.Start, AggregationEnd = aggregationEnd, DataBaseFolder = sessionDb.RegisterPackage });
                    });
                }
            }
            return views;
        }

        /// <summary>
        /// Looks up a stored view by session id and bucket size in whole milliseconds, returning
        /// its scalar as an int, or null when no row matches.
        /// </summary>
        public int? SelectGroup(SqliteConnection conn, long sessionID, TimeSpan bucketSize)
        {
            int? tableSize = null;
            // The bucket size is cast to whole milliseconds, so a one-minute bucket is passed as
            // 60000.
            int roundTripTimeMs = (int)bucketSize.TotalMilliseconds;
            using (SqliteTransaction transaction = conn.BeginTransaction())
            {
                using (SqliteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = StubToken.NavigateCondition(15655);
                    cmd.Parameters.AddWithValue(StubToken.NavigateCondition(15931), sessionID);
                    cmd.Parameters.AddWithValue(StubToken.NavigateCondition(15956), roundTripTimeMs);

                    var value = cmd.ExecuteScalar();
                    cmd.Parameters.Clear();
                    tableSize = value == null ? (int?)null : Convert.ToInt32(value);

                    return tableSize;
                }
            }
        }

        /// <summary>
        /// Runs the insert on the caller's command and clears its parameters so the command can be
        /// reused; RegisterPackage ignores the returned value.
        /// </summary>
        public int Join(SqliteCommand cmd, long sessionID, TimeSpan bucketSize)
        {
            int roundTripTimeMs = (int)bucketSize.TotalMilliseconds;

            cmd.CommandText = StubToken.NavigateCondition(15979);

            cmd.Parameters.AddWithValue(StubToken.NavigateCondition(16187), sessionID);
            cmd.Parameters.AddWithValue(StubToken.NavigateCondition(15956), roundTripTimeMs);

            cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();

            // The return value comes from ReferenceLayout.NavigateCondition on the command's
            // connection.
            return ReferenceLayout.NavigateCondition(cmd.Connection);
        }

        /// <summary>
        /// Falls back to the current UTC time when the query returns no row or DBNull; otherwise
        /// the value must be a 64-bit integer for the cast to succeed.
        /// </summary>
        private void ReadDatabaseTime(out DateTime time, SqliteConnection conn)
        {
            time = DateTime.UtcNow;
            var sql = StubToken.NavigateCondition(16208);
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;

                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        var dbTime = reader.GetValue(0);
                        time = dbTime == DBNull.Value ? DateTime.UtcNow : SolutionManagerBitmapScope.CloneFile((long)dbTime);
                    }
                }
            }
        }

        /// <summary>
        /// Sums row counts per key across the session's databases in the range, picks the key with
        /// the most rows as hostDbID, and returns that host's row ids together with a mask of row
        /// positions that differ between hosts.
        /// </summary>
        public List<int> PrintAddin(ActionStack session, DateTime startTime, DateTime endTime, out int hostDbID, out long differenceMask)
        {
            List<int> result = new List<int>();
            differenceMask = 0L;
            List<AssemblyTree> sessionDbs = m_settingsDbRW.CopyDatabase(session.SessionID, startTime, endTime, false);
            // Counts are merged under s_databaseLock, one database at a time.
            var rowCounts = new ConcurrentDictionary<int, int>();

            foreach (AssemblyTree sessionDb in sessionDbs)
            {
                lock (s_databaseLock)
                {
                    using (AssemblyTree.BitmapStream stream = sessionDb.RegisterTextFile())
                    {
                        sessionDb.SelectGroup(CountRows);

                        void CountRows(SqliteConnection connection)
                        {
                            ControlDictionary query = stream.CleanComponent<ControlDictionary>(true);
                            query.StartTime.Value = SolutionManagerBitmapScope.ExtractTemplate(startTime);
                            query.EndTime.Value = SolutionManagerBitmapScope.ExtractTemplate(endTime);
                            using (ActivatorDictionary reader = query.CloneFile())
                            {
                                while (reader.Read())
                                {
                                    int key = reader.GetInt32(0);
                                    int count = reader.GetInt32(1);
                                    // Counts for the same key add up across databases: 40 rows in
                                    // one and 25 in another give 65.
                                    if (rowCounts.ContainsKey(key))
                                    {
                                        rowCounts[key] = rowCounts[key] + count;
                                    }
                                    else
                                    {
                                        rowCounts.TryAdd(key, count);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Ties are settled by MaxBy; a chosen key of 0 or below leaves the mask 0 and the
            // result empty.
            int topHostDbID = EnumerableExtensions.MaxBy<KeyValuePair<int, int>, int>(rowCounts, x => x.Value).Key;
            var rowsByHost = new Dictionary<int, List<int>>();
            BitmapEventArgs.NavigateCondition(session).captionInstance.SelectGroup(ReadHostRows);
            if (topHostDbID > 0)
            {
                differenceMask = BuildDifferenceMask(rowsByHost);
                if (rowsByHost.ContainsKey(topHostDbID))
                {
                    result = rowsByHost[topHostDbID].ToList();
                }
            }
            hostDbID = topHostDbID;
            return result;

            void ReadHostRows(SqliteConnection connection)
            {
                using (SqliteCommand cmd = connection.CreateCommand())
                {
                    // The query is assembled from two fragments around every counted key, joined
                    // with the separator from StubToken.NavigateCondition(214).
                    cmd.CommandText = ProjectResolver.NavigateCondition(StubToken.NavigateCondition(100806),
                        string.Join(StubToken.NavigateCondition(214), rowCounts.Keys),
                        StubToken.NavigateCondition(100909));
                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Column 0 holds the row id and column 1 the host id; row ids are
                            // appended in reader order.
                            int hostId = reader.GetInt32(1);
                            int rowId = reader.GetInt32(0);
                            if (rowsByHost.ContainsKey(hostId))
                            {
                                rowsByHost[hostId].Add(rowId);
                            }
                            else
                            {
                                rowsByHost.Add(hostId, new List<int> { rowId });
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Bit i is set when position i differs between any two hosts adjacent in the dictionary's
        /// enumeration order, when either list is too short to have position i, or for every bit
        /// when either key is 0 or below. Example: [5,6,7] then [5,9,7] sets only bit 1, giving 2.
        /// </summary>
        private static long BuildDifferenceMask(Dictionary<int, List<int>> dboIds)
        {
            var prevContent = new List<int>();
            var prevKey = 0;

            // The bit count is the length of the longest list.
            int lowestRowCount = dboIds.Values.Max(x => x.Count);
            var memSet = new BitArray(lowestRowCount);

            bool first = true;
            foreach (KeyValuePair<int, List<int>> elem in dboIds)
            {
                // The first entry only becomes the comparison baseline and sets no bits.
                if (first)
                {
                    first = false;
                    prevContent = elem.Value.ToList();
                    prevKey = elem.Key;
                    continue;
                }
                if (elem.Key <= 0 || prevKey <= 0)
                {
                    for (int j = 0; j < lowestRowCount; j++)
                    {
                        memSet[j] = true;
                    }
                }
                else
                {
                    for (ushort i = 0; i < lowestRowCount; i++)
                    {
                        if (!memSet[i]) // once it's false it can't go back
                        {
                            if (i >= elem.Value.Count || i >= prevContent.Count())
                            {
                                memSet[i] = true;
                            }
                            else
                            {
                                memSet[i] = elem.Value[i] != prevContent[i];
                            }
                        }
                    }
                }

                prevKey = elem.Key;
                prevContent = elem.Value.ToList();
            }

            // BitArray.CopyTo puts bit 0 into the lowest bit of byte 0, so on a little-endian
            // machine bit i of the array becomes bit i of the returned value.
            byte[] result = new byte[8];
            memSet.CopyTo(result, 0);
            return ToInt64(result, 0);
        }

        /// <summary>
        /// Same as the overload below, searching the session databases, but under
        /// m_aggregationLock.
        /// </summary>
        public void AllocateSolution(long sessionID, DateTime sessionStart, TimeSpan bucketSize, IEnumerable<MethodToken> hosts,
            IEnumerable<int> resolvedHosts, IEnumerable<ContextEditor> sampleSets)
        {
            lock (this.m_aggregationLock)
            {
                this.AllocateSolution(sessionID, sessionStart, bucketSize, hosts, resolvedHosts, sampleSets, null);
            }
        }

        /// <summary>
        /// Writes one bucket's host rows into a chosen database: the one given, otherwise the first
        /// database covering sessionStart whose query for that instant returns a row, falling back
        /// to the first database found.
        /// </summary>
        public void AllocateSolution(long sessionID, DateTime sessionStart, TimeSpan bucketSize, IEnumerable<MethodToken> hosts,
          IEnumerable<int> resolvedHosts, IEnumerable<ContextEditor> sampleSets, AssemblyTree currentPath = null)
        {
            List<AssemblyTree> sessionDbs = new List<AssemblyTree>();
            if (currentPath != null)
            {
                sessionDbs.Add(currentPath);
            }
            else
            {
                sessionDbs = m_settingsDbRW.CopyDatabase(m_sessionInfo.SessionID, sessionStart, sessionStart, false);
            }
            AssemblyTree sessionDataProvider = sessionDbs.FirstOrDefault();
            if (sessionDbs.Count > 1)
            {
                foreach (AssemblyTree dBase in sessionDbs)
                {
                    // Only queried when several databases cover the instant; the lambda returns
                    // the database itself when a row exists, so a non-null result picks it.
                    AssemblyTree dbTime = dBase.SelectGroup((SqliteConnection conn) =>
                    {
                        var uploads = dBase.ToggleStore<ControlDictionary>(true);
                        uploads.StartTime.Value = SolutionManagerBitmapScope.ExtractTemplate(sessionStart);
                        uploads.EndTime.Value = SolutionManagerBitmapScope.ExtractTemplate(sessionStart);

                        using (ActivatorDictionary reader = uploads.CloneFile())
                            return reader.Read() ? dBase : null;
                    });

                    if (dbTime != null)
                    {
                        sessionDataProvider = dbTime;
                        break;
                    }
                }
            }

            sessionDataProvider.HideSymbol(WrapToken);
            void WrapToken(SqliteConnection settingsDb)
            {
                // The rows are written through LoadSolution on the connection with the session id,
                // bucket start, bucket size and host views.
                settingsDb.LoadSolution(sessionID, sessionStart, bucketSize, hosts);
            }
        }

        /// <summary>
        /// Returns a StubTable for the given id, subscribed so that it calls its own
        /// AllocateSolution when that session expires.
        /// </summary>
        public FileList UpdateOutline(long sessionDataEnd)
        {
            var ret = new StubTable(sessionDataEnd, this);

            SessionDataExpired += WrapToken;

            void WrapToken(object sessionDataExpired, ResourceInfo sootSession)
            {
                // The handler compares the table's NavigateCondition with the expired id, so each
                // table reacts only to its own session.
                if (ret.NavigateCondition == sootSession.SessionDbID)
                {
                    ret.AllocateSolution();
                }
            }
            return ret;
        }
    }
}
