using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.ExceptionManagement;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Persistence.Sqlite;

namespace CoreLib
{
    /// <summary>
    /// Storage side of one session (the per-session ActionStack NodeEditor builds): its ids, its
    /// persistence mode and the session file that covers each point in time, one file per
    /// period of the master storage's scope.
    /// </summary>
    public partial class MethodManager : ActionStack
    {
        private readonly NodeEditor owner;
        private readonly Action<Exception> errorHandler;
        private readonly TreeNodeSettings masterStorage;
        private readonly AssemblyTree primaryAssembly;
        private AssemblyTree currentAssembly;
        private SessionPersistenceMode persistenceMode = SessionPersistenceMode.PersistLocally;
        private bool closed;
        private DynamicDnsMode dynamicDnsMode;
        private bool finalHopOnly;
        private int adHocLoadCycles;
        private bool stored;
        private ContextStream aggregator;
        private readonly Dictionary<long, ExceptionBundle> exceptionBundles = new Dictionary<long, ExceptionBundle>();
        private readonly Dictionary<long, ContextEditor> storedRoutes = new Dictionary<long, ContextEditor>();

        public MethodManager(NodeEditor owner, Action<Exception> errorHandler, AssemblyTree primaryAssembly, TreeNodeSettings masterStorage)
        {
            this.owner = owner;
            this.errorHandler = errorHandler;
            this.primaryAssembly = primaryAssembly;
            this.currentAssembly = primaryAssembly;
            this.masterStorage = masterStorage;
        }

        /// <summary>
        /// Connection setup steps for a new session file (run on the open connection before its
        /// first use). Their SQL is hidden with the rest of the session SQL and no statement for
        /// them is in the code, so these steps do nothing here.
        /// </summary>
        public static void AttachConnection(SqliteConnection connection)
        {
        }

        public static void IncreaseCommand(SqliteConnection connection)
        {
        }

        public static void RemoveClient(SqliteConnection connection)
        {
        }

        public static void UncheckDialog(SqliteConnection connection)
        {
        }

        /// <summary>
        /// Clean-up step run on the legacy file after a merge; its SQL is hidden too (see above).
        /// </summary>
        public static void ResolveStream(SqliteConnection connection)
        {
        }

        /// <summary>
        /// The session's first file, the one it was created or reopened with.
        /// </summary>
        public AssemblyTree captionInstance
        {
            get { return primaryAssembly; }
        }

        /// <summary>
        /// Set once the session is closed: nothing more is written or read for it.
        /// </summary>
        public bool variableHeader
        {
            get { return closed; }
        }

        public long DbID
        {
            get { return primaryAssembly.SessionDbID; }
        }

        public string SessionID { get; set; }

        public long HubSessionID { get; set; }

        public string SentinelID { get; set; }

        public long HubSentinelID { get; set; }

        public string MagnetoID { get; set; }

        public CollectorMode CollectorMode { get; set; }

        public string OriginalTarget { get; set; }

        public SessionPersistenceMode PersistenceMode
        {
            get { return persistenceMode; }
        }

        public void ExtractTemplate(SessionPersistenceMode mode)
        {
            SessionPersistenceMode oldMode = persistenceMode;
            persistenceMode = mode;
            if (oldMode != mode)
            {
                NavigateCondition?.Invoke(new SessionPersistenceModeChangedEventArgs { OldMode = oldMode, NewMode = mode });
            }
        }

        /// <summary>
        /// Reopens a stored session: takes its ids from the master storage (when its row can be
        /// read) and, with open set, reports whether its file opens.
        /// </summary>
        public bool DisconnectRegistry(string sessionId, bool open)
        {
            SessionID = sessionId;
            QueueSet session = masterStorage.LoadSession(sessionId);
            if (session != null)
            {
                OriginalTarget = session.OriginalTarget;
                SentinelID = session.SentinelID;
                MagnetoID = session.MagnetoID;
                HubSentinelID = session.HubSentinelID;
                HubSessionID = session.HubSessionID;
                CollectorMode = session.CollectorMode;
                persistenceMode = session.PersistenceMode;
            }
            return !open || primaryAssembly.FindNode(DateTime.UtcNow);
        }

        /// <summary>
        /// The session file covering the time stamp: the current file when its period holds the
        /// time, else a registered file of the session, else a new file in the time's period
        /// folder, registered with the master storage and made the current file.
        /// </summary>
        public AssemblyTree UncheckQueue(string sessionId, long timeStamp)
        {
            DateTime time = Utils.SolutionManagerBitmapScope.CloneFile(timeStamp);
            if (currentAssembly.CloseDialog.Start <= time && time <= currentAssembly.CloseDialog.End)
            {
                return currentAssembly;
            }
            List<AssemblyTree> files = masterStorage.CopyDatabase(sessionId, time, time, false);
            if (files != null && files.Count > 0)
            {
                return files[0];
            }
            string path = owner.ReplaceStub(OriginalTarget ?? string.Empty, sessionId, time);
            AssemblyTree tree = masterStorage.HideDatabase(owner.ShowStore(time), new DirectoryInfo(Path.GetDirectoryName(path)).Name, Path.GetFileName(path), sessionId, true);
            masterStorage.ClearSymbol(new XmlFileStream { ya = sessionId, xz = DbID, captionInstance = new List<AssemblyTree> { tree } }, true);
            currentAssembly = tree;
            return tree;
        }

        /// <summary>
        /// Flush step the worker runs after each batch of writes. Only SQL could do it and none
        /// for it is in the code (session SQL is hidden), so nothing runs here.
        /// </summary>
        public void DisableSymbol()
        {
        }

        /// <summary>
        /// Closes the session: later writes for it are dropped and its files are released.
        /// </summary>
        public void TestFile()
        {
            closed = true;
            masterStorage.DatabaseCache?.ToggleStore(SessionID);
            CloseDialog();
        }

        public event DriveLayout NavigateCondition;

        public event DynamicDnsModeChangedHandler UpdateOutline;

        /// <summary>
        /// Raised when stored data was loaded into a table (or a reload is asked for).
        /// </summary>
        public event Action AllocateSolution;

        /// <summary>
        /// Raised for each sample handed over for storage.
        /// </summary>
        public event Action<DirectoryHelper> RegisterPackage;

        public DynamicDnsMode DynamicDnsMode
        {
            get { return dynamicDnsMode; }
        }

        public void PrintAddin(DynamicDnsMode mode)
        {
            DynamicDnsMode oldMode = dynamicDnsMode;
            dynamicDnsMode = mode;
            if (oldMode != mode)
            {
                UpdateOutline?.Invoke(new SessionDynamicDnsModeChangedEventArgs { OldMode = oldMode, NewMode = mode });
            }
        }

        public bool FinalHopOnly
        {
            get { return finalHopOnly; }
        }

        public void RegisterTextFile(bool finalHop)
        {
            finalHopOnly = finalHop;
        }

        public int AdHocLoadCycles
        {
            get { return adHocLoadCycles; }
        }

        public void QuoteActivator(int cycles)
        {
            adHocLoadCycles = cycles;
        }

        /// <summary>
        /// Set once a whole table has been handed over for storage (CloneFile, CleanComponent).
        /// </summary>
        public bool PrintMemory
        {
            get { return stored; }
        }

        /// <summary>
        /// Set while the session is not persisted locally: nothing of it is in the session files.
        /// </summary>
        public bool QuoteTemplate
        {
            get { return persistenceMode != SessionPersistenceMode.PersistLocally; }
        }

        public DomainTree AggregateSampleRequests
        {
            get { return aggregator ?? (aggregator = new ContextStream(primaryAssembly, errorHandler, this, masterStorage)); }
        }

        /// <summary>
        /// Stores the whole table (hosts, routes, samples and comments not stored yet); with persist
        /// set the session is switched to local persistence first. False when it is not persisted.
        /// </summary>
        public bool CloneFile(OptionsTable table, Hosts hosts, bool persist = true)
        {
            if (persist)
            {
                ExtractTemplate(SessionPersistenceMode.PersistLocally);
            }
            if (QuoteTemplate)
            {
                return false;
            }
            CleanComponent(table, hosts, null);
            return true;
        }

        /// <summary>
        /// Imports the table into the session's storage: hosts, routes, then the samples not stored
        /// yet (progress as a fraction, stopping when the progress is cancelled), then the comments.
        /// </summary>
        public void CleanComponent(OptionsTable table, Hosts hosts, ProgressInfo progress)
        {
            UnregisterDrive(hosts);
            foreach (ContextEditor route in table.Routes.AllocateSolution.Where(r => r.DbID == 0))
            {
                EnableDirectory(route, table, hosts);
            }
            List<DirectoryHelper> samples = table.SampleSets.ShowStore.Where(x => x.DbID == 0).ToList();
            for (int i = 0; i < samples.Count; i++)
            {
                if (progress != null && progress.CancelTokenSource.IsCancellationRequested)
                {
                    return;
                }
                InsertToolbar(samples[i], table, hosts);
                progress?.UpdateProgress((i + 1f) / samples.Count, string.Empty);
            }
            foreach (TreeNodeDictionary comment in table.Comments.ToArray())
            {
                DeleteActivity(comment);
            }
            stored = true;
        }

        /// <summary>
        /// Releases the session's open files; a later write opens them again.
        /// </summary>
        public void CloseDialog()
        {
            foreach (AssemblyTree tree in new[] { primaryAssembly, currentAssembly })
            {
                using (AssemblyTree.BitmapStream stream = tree.CleanComponent())
                {
                    stream.CloneFile(false);
                }
            }
        }

        public void EnableDirectory(ContextEditor route, OptionsTable table, Hosts hosts)
        {
            Persist(Utils.SolutionManagerBitmapScope.ExtractTemplate(DateTime.UtcNow), tree => WriteRoute(tree, route));
        }

        /// <summary>
        /// Runs on the worker: inserts the route (and its hosts not stored yet) unless it has a row;
        /// the route is kept by its row id, so samples read back find it.
        /// </summary>
        private void WriteRoute(AssemblyTree tree, ContextEditor route)
        {
            if (route.DbID != 0)
            {
                return;
            }
            foreach (ReferenceContext host in route.Hosts.GetHosts().Where(h => h.DbID == 0))
            {
                WriteHost(tree, host);
            }
            RouteInsert insert = tree.ToggleStore<RouteInsert>();
            insert.PopularityParam.Value = route.NavigateCondition;
            insert.RouteIDParam.Value = route.RouteID;
            route.DbID = insert.InsertToolbar();
            lock (storedRoutes)
            {
                storedRoutes[route.DbID] = route;
            }
        }

        /// <summary>
        /// Stores one sample in the file chosen by the given time stamp.
        /// </summary>
        public void IncreaseTextFile(DirectoryHelper sample, OptionsTable table, Hosts hosts, long timeStamp)
        {
            RegisterPackage?.Invoke(sample);
            Persist(timeStamp, tree =>
            {
                WriteRoute(tree, sample.NavigateCondition);
                SampleSetInsert insert = tree.ToggleStore<SampleSetInsert>();
                insert.RouteParam.Value = (int)sample.NavigateCondition.DbID;
                insert.DateTimeParam.Value = Utils.SolutionManagerBitmapScope.ExtractTemplate(sample.TraceDatime);
                insert.LatenciesParam.Value = EncodeLatencies(sample.HostLatencies);
                sample.DbID = insert.InsertToolbar();
            });
        }

        public void InsertToolbar(DirectoryHelper sample, OptionsTable table, Hosts hosts)
        {
            IncreaseTextFile(sample, table, hosts, Utils.SolutionManagerBitmapScope.ExtractTemplate(sample.TraceDatime));
        }

        public void ReplaceStub(OptionsTable table, List<DirectoryHelper> samples)
        {
            foreach (DirectoryHelper sample in samples)
            {
                InsertToolbar(sample, table, null);
            }
        }

        /// <summary>
        /// Loads the samples stored for the time window and returns the table's samples in it.
        /// </summary>
        public ArraySegment<DirectoryHelper> BatchBuildServer(OptionsTable table, Hosts hosts, DateTime start, DateTime end)
        {
            HideSymbol(table, hosts, start, end, 0, int.MaxValue);
            table.SampleSets.ReplaceStub(start, end, out int startIndex, out int endIndex);
            if (startIndex < 0)
            {
                return new ArraySegment<DirectoryHelper>(new DirectoryHelper[0]);
            }
            return new ArraySegment<DirectoryHelper>(table.SampleSets.ShowStore.ToArray(), startIndex, endIndex - startIndex + 1);
        }

        /// <summary>
        /// The stored samples with row ids between the bounds, at most count of them.
        /// </summary>
        public DirectoryHelper[] BatchBuildServer(OptionsTable table, Hosts hosts, long fromID, long toID, int count)
        {
            List<DirectoryHelper> samples = new List<DirectoryHelper>();
            foreach (AssemblyTree tree in masterStorage.CopyDatabase(SessionID, DateTime.MinValue, DateTime.MaxValue, false) ?? new List<AssemblyTree>())
            {
                tree.SelectGroup(connection =>
                {
                    ReferenceQueue query = tree.ToggleStore<ReferenceQueue>();
                    query.SessionParam.Value = DbID;
                    query.StartDbIDParam.Value = fromID;
                    query.EndDbIDParam.Value = toID;
                    query.LimitParam.Value = count - samples.Count;
                    using (ActivatorDictionary reader = query.CloneFile())
                    {
                        samples.AddRange(ReadSamples(reader, table));
                    }
                });
            }
            return samples.Take(count).ToArray();
        }

        /// <summary>
        /// Gives the time range the session's files cover (now for both when it has none).
        /// </summary>
        public void ToggleStore(OptionsTable table, Hosts hosts, out DateTime start, out DateTime end)
        {
            List<AssemblyTree> files = masterStorage.CopyDatabase(SessionID, DateTime.MinValue, DateTime.MaxValue, false);
            start = end = DateTime.UtcNow;
            if (files != null && files.Count > 0)
            {
                start = files.Min(f => f.CloseDialog.Start);
                end = files.Max(f => f.CloseDialog.End);
            }
        }

        /// <summary>
        /// Loads all samples of one session file into the table.
        /// </summary>
        public void ToggleStore(OptionsTable table, Hosts hosts, AssemblyTree file)
        {
            LoadSamples(file, table, file.CloseDialog.Start, file.CloseDialog.End, 0, int.MaxValue);
        }

        /// <summary>
        /// The table's route stored under the row id (the fallback when no route has the id as its
        /// route id).
        /// </summary>
        public ContextEditor SelectGroup(OptionsTable table, Hosts hosts, long routeDbId)
        {
            return table.Routes.CleanComponent(routeDbId);
        }

        /// <summary>
        /// The most used routes first, at most count of them.
        /// </summary>
        public List<ContextEditor> Join(OptionsTable table, Hosts hosts, int count)
        {
            return table.Routes.AllocateSolution.OrderByDescending(r => r.NavigateCondition).Take(count).ToList();
        }

        /// <summary>
        /// Loads the window's samples, with extraBefore more samples ahead of the start and at most
        /// maxSamples in all.
        /// </summary>
        public void HideSymbol(OptionsTable table, Hosts hosts, DateTime start, DateTime end, int extraBefore, int maxSamples)
        {
            foreach (AssemblyTree tree in masterStorage.CopyDatabase(SessionID, start, end, false) ?? new List<AssemblyTree>())
            {
                LoadSamples(tree, table, start, end, extraBefore, maxSamples);
            }
        }

        /// <summary>
        /// Stores the hosts not stored yet.
        /// </summary>
        public void UnregisterDrive(Hosts hosts)
        {
            foreach (ReferenceContext host in hosts.GetHostsCopy().Where(h => h.DbID == 0))
            {
                GenerateStub(host);
            }
        }

        /// <summary>
        /// The route of the last sample at or before the time.
        /// </summary>
        public ContextEditor FindNode(OptionsTable table, Hosts hosts, DateTime time)
        {
            int index = table.SampleSets.GenerateStub(time);
            if (index < 0)
            {
                index = ~index - 1;
            }
            return index < 0 ? null : table.SampleSets.ShowStore[index].NavigateCondition;
        }

        /// <summary>
        /// Drops the table's samples of the time range from memory (the stored ones stay in the files).
        /// </summary>
        public void ClearSymbol(OptionsTable table, Hosts hosts, DateTime start, DateTime end)
        {
            table.SampleSets.ReplaceStub(start, end, out int startIndex, out int endIndex);
            if (startIndex >= 0)
            {
                table.SampleSets.PrintMemory(startIndex, endIndex - startIndex + 1);
            }
        }

        /// <summary>
        /// Stores a comment: a new one is inserted, a stored one (with its deleted flag) rewritten.
        /// </summary>
        public void DeleteActivity(TreeNodeDictionary comment)
        {
            Persist(Utils.SolutionManagerBitmapScope.ExtractTemplate(comment.Date), tree =>
            {
                if (comment.DbID == 0)
                {
                    CommentInsert insert = tree.ToggleStore<CommentInsert>();
                    insert.SessionIDParam.Value = DbID;
                    insert.ContentsParam.Value = comment.Contents;
                    insert.DateParam.Value = Utils.SolutionManagerBitmapScope.ExtractTemplate(comment.Date);
                    insert.CommentIDParam.Value = comment.CommentID;
                    insert.UpdateNumberParam.Value = comment.UpdateNumber;
                    comment.DbID = insert.IncreaseTextFile();
                    return;
                }
                ViewConverter update = tree.ToggleStore<ViewConverter>();
                update.IDParam.Value = comment.DbID;
                update.CommentIDParam.Value = comment.CommentID;
                update.ContentsParam.Value = comment.Contents;
                update.UpdateNumberParam.Value = comment.UpdateNumber;
                update.DeletedParam.Value = comment.Deleted ? 1 : 0;
                update.DateParam.Value = Utils.SolutionManagerBitmapScope.ExtractTemplate(comment.Date);
                update.ExtractTemplate();
            });
        }

        /// <summary>
        /// Deletes the session's stored data.
        /// </summary>
        public void HideDatabase()
        {
            owner.EnableDirectory(SessionID);
        }

        /// <summary>
        /// Flushes the session's pending writes.
        /// </summary>
        public void DisposeToolbar()
        {
            DisableSymbol();
        }

        /// <summary>
        /// Stores one host: inserted when new, else its row rewritten (names change on re-resolve).
        /// </summary>
        public void GenerateStub(ReferenceContext host)
        {
            Persist(Utils.SolutionManagerBitmapScope.ExtractTemplate(DateTime.UtcNow), tree => WriteHost(tree, host));
        }

        private static void WriteHost(AssemblyTree tree, ReferenceContext host)
        {
            if (host.DbID == 0)
            {
                HostInsert insert = tree.ToggleStore<HostInsert>();
                insert.IPParam.Value = Utils.ComponentFactoryBitmapScope.CloneFile(host.IPAddress);
                insert.DNSParam.Value = host.HostName ?? string.Empty;
                insert.DescriptionParam.Value = host.AliasName ?? string.Empty;
                insert.HostIDParam.Value = host.HostID;
                insert.UpdateNumber.Value = host.UpdateNumber;
                host.DbID = insert.IncreaseTextFile();
                return;
            }
            BitmapResolver update = tree.ToggleStore<BitmapResolver>();
            update.IDParam.Value = host.DbID;
            update.IPParam.Value = Utils.ComponentFactoryBitmapScope.CloneFile(host.IPAddress);
            update.DNSParam.Value = host.HostName ?? string.Empty;
            update.DescriptionParam.Value = host.AliasName ?? string.Empty;
            update.HostIDParam.Value = host.HostID;
            update.UpdateNumber.Value = host.UpdateNumber;
            update.ExtractTemplate();
        }

        /// <summary>
        /// Tells the listeners the session's data is now in storage (after an import), so they read
        /// it from there.
        /// </summary>
        public void IncreaseReference()
        {
            AllocateSolution?.Invoke();
        }

        /// <summary>
        /// Rewrites the rows of all stored hosts.
        /// </summary>
        public void CloseStream(Hosts hosts)
        {
            foreach (ReferenceContext host in hosts.GetHostsCopy().Where(h => h.DbID != 0))
            {
                GenerateStub(host);
            }
        }

        /// <summary>
        /// Keeps an exception bundle under its key and stores it as JSON text.
        /// </summary>
        public void EnablePage(long id, ExceptionBundle bundle)
        {
            lock (exceptionBundles)
            {
                exceptionBundles[id] = bundle;
            }
            string text = JsonConvert.SerializeObject(bundle);
            Persist(Utils.SolutionManagerBitmapScope.ExtractTemplate(DateTime.UtcNow), tree =>
            {
                StoreFactory insert = tree.ToggleStore<StoreFactory>();
                insert.CloudIDParam.Value = id;
                insert.ExceptionBundleParam.Value = text;
                insert.ExtractTemplate();
            });
        }

        public List<ExceptionBundle> SearchPane()
        {
            lock (exceptionBundles)
            {
                return exceptionBundles.Values.ToList();
            }
        }

        public void ShowStore()
        {
            lock (exceptionBundles)
            {
                exceptionBundles.Clear();
            }
        }

        /// <summary>
        /// Stores the id of the last sample set the hub has taken from this session.
        /// </summary>
        public void Check(long lastSampleSetId)
        {
            Persist(Utils.SolutionManagerBitmapScope.ExtractTemplate(DateTime.UtcNow), tree =>
            {
                QueueLoader update = tree.ToggleStore<QueueLoader>();
                update.IDParam.Value = DbID;
                update.LastHubSampleSetIDParam.Value = lastSampleSetId;
                update.ExtractTemplate();
            });
        }

        /// <summary>
        /// Queues a write for the worker of the owner; the time stamp picks the session file.
        /// </summary>
        private void Persist(long timeStamp, Action<AssemblyTree> write)
        {
            owner.SelectGroup(sessionId => write, SessionID, timeStamp);
        }

        private void LoadSamples(AssemblyTree tree, OptionsTable table, DateTime start, DateTime end, int extraBefore, int maxSamples)
        {
            tree.SelectGroup(connection =>
            {
                ActionResolver query = tree.ToggleStore<ActionResolver>();
                query.SessionParam.Value = DbID;
                query.StartTimeParam.Value = Utils.SolutionManagerBitmapScope.ExtractTemplate(start);
                query.EndTimeParam.Value = Utils.SolutionManagerBitmapScope.ExtractTemplate(end);
                query.ExtraSamplesBeforeParam.Value = extraBefore;
                query.MaxSamplesToLoad.Value = maxSamples;
                using (ActivatorDictionary reader = query.CloneFile())
                {
                    table.SampleSets.IncreaseReference(ReadSamples(reader, table));
                }
            });
        }

        /// <summary>
        /// Sample rows in the columns the sample insert writes: row id, route row id, time, latencies.
        /// The route is the table's or one this session stored; rows of other routes are skipped.
        /// </summary>
        private List<DirectoryHelper> ReadSamples(ActivatorDictionary reader, OptionsTable table)
        {
            List<DirectoryHelper> samples = new List<DirectoryHelper>();
            while (reader.Read())
            {
                long routeDbId = reader.GetInt64(ActionResolver.SecondColumn);
                ContextEditor route = table.Routes.CleanComponent(routeDbId);
                if (route == null)
                {
                    lock (storedRoutes)
                    {
                        storedRoutes.TryGetValue(routeDbId, out route);
                    }
                }
                if (route == null)
                {
                    continue;
                }
                DirectoryHelper sample = new DirectoryHelper(false, Utils.SolutionManagerBitmapScope.CloneFile(reader.GetInt64(ActionResolver.ThirdColumn)), TimeSpan.Zero, route);
                sample.DbID = reader.GetInt64(ActionResolver.FirstColumn);
                byte[] latencies = reader.GetValue(ActionResolver.FourthColumn) as byte[] ?? new byte[0];
                for (int i = 0; i + 6 <= latencies.Length; i += 6)
                {
                    sample.HostLatencies.UpdateOutline(BitConverter.ToUInt16(latencies, i), BitConverter.ToSingle(latencies, i + 2));
                }
                samples.Add(sample);
            }
            return samples;
        }

        /// <summary>
        /// Six bytes a hop: the hop number, then its latency.
        /// </summary>
        private static byte[] EncodeLatencies(ActionTable latencies)
        {
            return latencies.SelectMany(x => BitConverter.GetBytes(x.Key).Concat(BitConverter.GetBytes(x.Value))).ToArray();
        }
    }
}
