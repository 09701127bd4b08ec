/*
 * Opens a legacy session store held in a SQLite file, migrates its schema up to version 17, and
 * moves its sessions into per-period session files in the background until the store can be
 * closed. IncreaseTextFile is the only way to build an instance, and it runs BatchBuildServer,
 * which upgrades the schema before RegisterPackage starts the cleanup task. That task repeatedly
 * calls CleanComponent, which hands each stored session to MergeSession and, through it, to
 * CopyEvents. The static useLegacySessionsFile flag gates several public methods and the upgrade
 * and cleanup paths, and all instances share it. _cancellation is shared by the cleanup task,
 * MergeSession and CopyEvents, so one Cancel stops all three. Once the store is emptied or
 * rejected, xm is closed and set to null and the flag is cleared, so the instance should not be
 * used afterwards.
 */
using System;
using System.IO;
using Microsoft.Data.Sqlite;
using System.Threading.Tasks;
using System.Threading;
using Seldevel.Common;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CoreLib
{
    /// <summary>
    /// Dispose closes xm and cancels a running cleanup task. UpgradeSchema, RunCleanup and
    /// CloseDialog also call Dispose on their own instance when they find the store unusable.
    /// </summary>
    public class DriveDesigner : ClientCollection, IDisposable
    {
        /// <summary>
        /// Handle on the legacy store, built only from the file-name part of the path passed to
        /// IncreaseTextFile. Every query on the legacy store goes through it. Dispose sets it to
        /// null, so any later method that reaches xm throws NullReferenceException.
        /// </summary>
        public AssemblyTree xm;
        /// <summary>
        /// Static, so a single flag is shared by every instance. IncreaseTextFile sets it from
        /// File.Exists. Dispose, UpgradeSchema and the completion paths of RunCleanup and
        /// CloseDialog clear it. Methods that check it do nothing, or return an empty or null
        /// result, while it is false.
        /// </summary>
        internal static bool useLegacySessionsFile { get; set; } = false;

        /// <summary>
        /// Raised once the legacy store has been emptied and closed, by RunCleanup or CloseDialog.
        /// Handlers run on the background thread that detected this.
        /// </summary>
        public event Action EnableDirectory;

        /// <summary>
        /// Error sink for exceptions caught in background work and queries. Every call goes through
        /// the null-conditional operator, so leaving it null silently drops those errors.
        /// </summary>
        public Action<Exception> xn;
        /// <summary>
        /// Highest version the migration chain in UpgradeSchema reaches. A file reporting a larger
        /// version is rejected with SymbolType instead of being opened.
        /// </summary>
        private const int CurrentSchemaVersion = 17;
        /// <summary>
        /// Created once per instance and never replaced. Its token starts the cleanup task, and
        /// RunCleanup, MergeSession and CopyEvents poll it. Cancelling it through Dispose or
        /// RegisterPackage(false) therefore stops all of them for the rest of the instance's life.
        /// </summary>
        CancellationTokenSource _cancellation = new CancellationTokenSource();

        /// <summary>
        /// Receives the per-period file records (ClearSymbol, CopySolution). Its DatabaseCache is
        /// the object locked around cache updates in RunCleanup, CloseDialog and MergeSession.
        /// </summary>
        TreeNodeSettings _masterStorage { get; set; }
        /// <summary>
        /// Supplies the period ranges (ShowStore), the period granularity (Check) and the
        /// per-period file paths (ReplaceStub). Its RemoveGroup is called with xm.PrintAddin
        /// whenever the store is abandoned.
        /// </summary>
        NodeEditor _storageManager { get; set; }

        /// <summary>
        /// Private, so construction goes through IncreaseTextFile, which builds an instance only
        /// when the file exists. Nothing is read here; schema work starts later in
        /// BatchBuildServer.
        /// </summary>
        private DriveDesigner(string path, NodeEditor storageManager, TreeNodeSettings masterStorage, bool processInner, Action<Exception> onError, Action onCleanupStarting = null)
        {
            // Only the file name is kept, and the second argument is an empty string.
            // MergeSession, by contrast, builds its per-period files with the parent directory
            // name, a new-file flag and AssistantResolver.captionInstance.
            xm = new AssemblyTree(Path.GetFileName(path), string.Empty, false, AssistantResolver.uriPosition);
            _cleanupStarting = onCleanupStarting;

            _masterStorage = masterStorage;
            _storageManager = storageManager;

            _processInner = processInner;
        }

        /// <summary>
        /// Decides whether MergeSession also copies events and updates the inner file for each
        /// period. It is set here and overwritten with true when the cleanup task starts.
        /// </summary>
        private bool _processInner;
        /// <summary>
        /// Optional callback that RunCleanup invokes once, before it re-runs the schema check and
        /// enters its loop.
        /// </summary>
        private Action _cleanupStarting;
        /// <summary>
        /// Last task started by RegisterPackage. Its Status decides whether a new task may start
        /// and whether Dispose needs to cancel.
        /// </summary>
        private Task _cleanupTask;

        /// <summary>
        /// Describes one statement built by the template loops in UpgradeSchema and
        /// RebuildTemplates. It holds the table the statement applies to, whether an extra fixed
        /// piece is inserted, and the ordered column list, which is joined twice with two different
        /// separators.
        /// </summary>
        private class TableTemplate
        {
            private string _table;
            private bool _unique;
            private readonly List<string> _columns = new List<string>();
            public List<string> Columns { get { return _columns; } }
            public string Table { get { return _table; } set { _table = value; } }
            public bool Unique { get { return _unique; } set { _unique = value; } }
        };
        /// <summary>
        /// Templates applied by the version 11 step and by RebuildTemplates. The list is static, so
        /// all instances share it.
        /// </summary>
        static readonly List<TableTemplate> _tableTemplates = new List<TableTemplate>();
        /// <summary>
        /// Maps a key to a set of values. Each entry becomes one statement by formatting a fixed
        /// text with the key and with the values joined by a fixed separator. Used by the version 9
        /// step and by DeleteUnusedRecords.
        /// </summary>
        static readonly Dictionary<string, string[]> _legacyDeleteGroups = new Dictionary<string, string[]>()
        {
            {StubToken.NavigateCondition(19527), new[] { StubToken.NavigateCondition(19572), StubToken.NavigateCondition(19645), StubToken.NavigateCondition(19698) } },
            {StubToken.NavigateCondition(19757), new[] { StubToken.NavigateCondition(19572), StubToken.NavigateCondition(19796), StubToken.NavigateCondition(19849) } },
            {StubToken.NavigateCondition(19930), new[] { StubToken.NavigateCondition(19572), StubToken.NavigateCondition(19969), StubToken.NavigateCondition(20026), StubToken.NavigateCondition(20083), StubToken.NavigateCondition(20140), StubToken.NavigateCondition(20193), StubToken.NavigateCondition(20246), StubToken.NavigateCondition(20305), StubToken.NavigateCondition(20378), StubToken.NavigateCondition(20419), StubToken.NavigateCondition(20470) } },
        };
        /// <summary>
        /// Templates applied by the version 12 step and, before _tableTemplates, by
        /// RebuildTemplates.
        /// </summary>
        static readonly List<TableTemplate> _sessionTableTemplates = new List<TableTemplate>();
        /// <summary>
        /// Formatted the same way as _legacyDeleteGroups, but used only by DeleteUnusedRecords.
        /// That method runs these entries first and then the legacy ones, in a single transaction.
        /// </summary>
        static readonly Dictionary<string, string[]> _sessionDeleteGroups = new Dictionary<string, string[]>()
        {
            {StubToken.NavigateCondition(20545), new[] { StubToken.NavigateCondition(20562), StubToken.NavigateCondition(20635), StubToken.NavigateCondition(20672), StubToken.NavigateCondition(20717), StubToken.NavigateCondition(20746), StubToken.NavigateCondition(20831), StubToken.NavigateCondition(20916), StubToken.NavigateCondition(20999), StubToken.NavigateCondition(21028), StubToken.NavigateCondition(21059), StubToken.NavigateCondition(21140), StubToken.NavigateCondition(21203), StubToken.NavigateCondition(21282) } },
            {StubToken.NavigateCondition(11825), new[] { StubToken.NavigateCondition(20562), StubToken.NavigateCondition(21335), StubToken.NavigateCondition(21366), StubToken.NavigateCondition(21393), StubToken.NavigateCondition(21428) } },
            {StubToken.NavigateCondition(21457), new[] { StubToken.NavigateCondition(19572), StubToken.NavigateCondition(21474), StubToken.NavigateCondition(21523), StubToken.NavigateCondition(21584), StubToken.NavigateCondition(21643), StubToken.NavigateCondition(21710), StubToken.NavigateCondition(21757), StubToken.NavigateCondition(21804), StubToken.NavigateCondition(21859), StubToken.NavigateCondition(21922) } },
            {StubToken.NavigateCondition(21971), new[] { StubToken.NavigateCondition(19572), StubToken.NavigateCondition(21996), StubToken.NavigateCondition(22033), StubToken.NavigateCondition(22090) } },
            {StubToken.NavigateCondition(22137), new[] { StubToken.NavigateCondition(19572), StubToken.NavigateCondition(21996), StubToken.NavigateCondition(22180), StubToken.NavigateCondition(22229) } },
            {StubToken.NavigateCondition(22284), new[] { StubToken.NavigateCondition(19572), StubToken.NavigateCondition(21996), StubToken.NavigateCondition(22180), StubToken.NavigateCondition(22321), StubToken.NavigateCondition(22370) } },
            {StubToken.NavigateCondition(22429), new[] { StubToken.NavigateCondition(19572), StubToken.NavigateCondition(21474), StubToken.NavigateCondition(22464) } },
            {StubToken.NavigateCondition(22505), new[] { StubToken.NavigateCondition(19572), StubToken.NavigateCondition(21474), StubToken.NavigateCondition(21710), StubToken.NavigateCondition(21757) } },
            {StubToken.NavigateCondition(22540), new[] { StubToken.NavigateCondition(19572), StubToken.NavigateCondition(22553), StubToken.NavigateCondition(22590), StubToken.NavigateCondition(22659) } },
            {StubToken.NavigateCondition(22710), new[] { StubToken.NavigateCondition(19572), StubToken.NavigateCondition(21710), StubToken.NavigateCondition(22737), StubToken.NavigateCondition(22786), StubToken.NavigateCondition(22831), StubToken.NavigateCondition(22892) } },
            {StubToken.NavigateCondition(22951), new[] { StubToken.NavigateCondition(19572), StubToken.NavigateCondition(22553), StubToken.NavigateCondition(22737), StubToken.NavigateCondition(22659), StubToken.NavigateCondition(22980) } },
            {StubToken.NavigateCondition(23039), new[] { StubToken.NavigateCondition(19572), StubToken.NavigateCondition(23078), StubToken.NavigateCondition(22737), StubToken.NavigateCondition(21710), StubToken.NavigateCondition(21757) } },
            {StubToken.NavigateCondition(23131), new[] { StubToken.NavigateCondition(23174), StubToken.NavigateCondition(23215) } },
        };

        /// <summary>
        /// Returns null when the file at path does not exist or when the schema check throws
        /// SymbolType. Otherwise it returns an instance whose schema is at CurrentSchemaVersion and
        /// whose cleanup task has started if runCleanup is true. That instance may already be
        /// disposed, because UpgradeSchema disposes it when no upgrade is needed or on a listed
        /// SQLite error.
        /// </summary>
        public static DriveDesigner IncreaseTextFile(string path, bool runCleanup, NodeEditor storageManager, TreeNodeSettings masterStorage, Action<Exception> onError, Action onCleanupStarting = null)
        {
            // The static flag must be set before construction, because BatchBuildServer,
            // UpgradeSchema and RegisterPackage each return early while it is false.
            useLegacySessionsFile = File.Exists(path);
            if (useLegacySessionsFile)
            {
                var awm = new DriveDesigner(path, storageManager, masterStorage, runCleanup, onError, onCleanupStarting);
                try
                {
                    // runCleanup is used twice: the constructor stores it as _processInner, and
                    // here it decides whether the cleanup task starts at all.
                    awm.BatchBuildServer(runCleanup);
                }
                catch (SymbolType xe)
                {
                    // Only SymbolType is caught here, which UpgradeSchema throws for a version
                    // above CurrentSchemaVersion. Any other exception propagates to the caller.
                    if (onError != null)
                        onError(xe);
                    //make absolutely sure to stop
                    useLegacySessionsFile = false;
                    return null;
                }
                return awm;
            }
            return null;
        }

        /// <summary>
        /// Looks up the store id and name for sessionId and merges that session with replaceCurrent
        /// set and without copying events. If several rows match, the last one read wins. If none
        /// match, MergeSession runs with id -1 and an empty name.
        /// </summary>
        public void NavigateCondition(string sessionId, DateTimeRange range)
        {
            string name = string.Empty;
            long dbId = -1;
            // This method does not check useLegacySessionsFile, so calling it after Dispose throws
            // on the null xm.
            xm.SelectGroup(condition =>
            {
                var query = xm.ToggleStore<TextFileConverter>(true);
                ((System.Data.Common.DbParameter)query.SessionID).Value = sessionId;

                using (var rdr = query.CloneFile())
                {
                    while (rdr.Read())
                    {
                        dbId = rdr.GetInt64(0);
                        name = Convert.ToString(rdr.GetValue(1));
                    }
                }
            });
            // range.Start is converted to the stored numeric form here and back to a DateTime
            // inside MergeSession. Because replaceCurrent is true, MergeSession then replaces that
            // period with the one containing the current UTC time.
            MergeSession(sessionId, dbId, name, Utils.SolutionManagerBitmapScope.ExtractTemplate(range.Start), true, false);
        }

        /// <summary>
        /// Resolves the store id for sessionId and clears that session's data through
        /// AllocateSolution, then returns sessionId. When the flag is clear it returns string.Empty
        /// without touching the store.
        /// </summary>
        public string UpdateOutline(string sessionId)
        {
            if (useLegacySessionsFile)
            {
                long sessionID = xm.SelectGroup<long>(condition =>
                {
                    using (var command = condition.CreateCommand())
                    {
                        command.CommandText = StubToken.NavigateCondition(104525);
                        var sessionIdParam = command.Parameters.AddWithValue(StubToken.NavigateCondition(16187), sessionId);
                        using (var rdr = command.ExecuteReader())
                        {
                            if (rdr.Read())
                            {
                                return rdr.GetInt64(0);
                            }
                        }
                    }
                    // With no matching row the id is -1, and AllocateSolution is still called with
                    // it, so each of its statements runs with -1 in place of an id.
                    return -1L;
                });
                AllocateSolution(sessionID);
                return sessionId;
            }
            return string.Empty;
        }

        /// <summary>
        /// Runs six fixed statements on xm inside one transaction, each formatted with sessionDbId
        /// through string.Format rather than bound as a parameter. Every statement has its own
        /// empty catch, so a failing one is skipped and the rest still run. The transaction is then
        /// committed with whatever succeeded, and callers get no signal of failures.
        /// </summary>
        public void AllocateSolution(long sessionDbId)
        {
            xm.HideSymbol(condition =>
            {
                using (var trn = condition.BeginTransaction())
                {
                    using (var command = condition.CreateCommand())
                    {
                        try
                        {
                            command.CommandText = string.Format(StubToken.NavigateCondition(104630), sessionDbId);
                            int rc = command.ExecuteNonQuery();
                        }
                        catch { }

                        try
                        {
                            command.CommandText = string.Format(StubToken.NavigateCondition(104896), sessionDbId);
                            command.ExecuteNonQuery();
                        }
                        catch { }

                        try
                        {
                            command.CommandText = string.Format(StubToken.NavigateCondition(104973), sessionDbId);
                            int rc = command.ExecuteNonQuery();
                        }
                        catch { }

                        try
                        {
                            command.CommandText = string.Format(StubToken.NavigateCondition(105048), sessionDbId);
                            int rc = command.ExecuteNonQuery();
                        }
                        catch { }

                        try
                        {
                            command.CommandText = string.Format(StubToken.NavigateCondition(105133), sessionDbId);
                            command.ExecuteNonQuery();
                        }
                        catch { }

                        try
                        {
                            command.CommandText = string.Format(StubToken.NavigateCondition(105317), sessionDbId);
                            int rc = command.ExecuteNonQuery();
                        }
                        catch { }

                        (trn)?.Commit();
                    }
                }
            });
        }

        /// <summary>
        /// When the flag is set, runs two parameterized statements for sessionId on xm. The command
        /// object is reused, so its parameters are cleared after the first statement and the second
        /// binds only its own value. The command is disposed in finally; an exception from either
        /// statement is not caught here.
        /// </summary>
        public void InsertToolbar(string sessionId)
        {
            if (useLegacySessionsFile)
            {
                xm.HideSymbol(condition =>
                {
                    SqliteCommand command = condition.CreateCommand();
                    try
                    {
                        command.CommandText = StubToken.NavigateCondition(105388);
                        command.Parameters.AddWithValue(StubToken.NavigateCondition(16187), sessionId);
                        command.ExecuteNonQuery();
                        command.Parameters.Clear();

                        command.CommandText = StubToken.NavigateCondition(105499);
                        SqliteParameter sessionparam = command.Parameters.AddWithValue(StubToken.NavigateCondition(16187), sessionId);
                        int rc = command.ExecuteNonQuery();
                        command.Parameters.Clear();
                    }
                    finally
                    {
                        command.Dispose();
                    }
                });
            }
        }

        /// <summary>
        /// Clears the shared flag first, so no instance treats the legacy store as open, then
        /// closes xm through a CleanComponent context and sets it to null. A cleanup task is
        /// cancelled only if it is in the Running state at that moment.
        /// </summary>
        public virtual void Dispose()
        {
            useLegacySessionsFile = false;
            if (xm != null)
            {
                // xm is set to null inside the using block, but the context taken from it is still
                // disposed when the block ends.
                using (var ctx = xm.CleanComponent())
                {
                    ctx.CloneFile(false);
                    xm = null;
                }
            }
            // Dispose can run more than once: the null check skips xm the second time, and
            // cancelling an already cancelled source does nothing.
            if (_cleanupTask != null)
            {
                if (_cleanupTask.Status == TaskStatus.Running)
                    _cancellation?.Cancel();
            }
        }

        /// <summary>
        /// With enable true, starts the cleanup task unless one is already running; with enable
        /// false, cancels a running task. Both branches are skipped while the flag is clear. After
        /// a cancel, the same cancelled token is passed to StartNew, so a later enable on this
        /// instance gets a task that is cancelled before it runs.
        /// </summary>
        public void RegisterPackage(bool enable)
        {
            if (useLegacySessionsFile)
            {
                if (enable)
                {
                    if (_cleanupTask != null)
                    {
                        if (_cleanupTask.Status == TaskStatus.Running)
                            return;
                    }
                    // OperationCanceledException is swallowed, so a cancel ends the task as
                    // completed rather than faulted. Any other exception escaping RunCleanup
                    // faults the task.
                    _cleanupTask = Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            // This line is reached only with enable true, so the task always runs
                            // RunCleanup with _processInner set, whatever the constructor
                            // received.
                            _processInner = enable;
                            RunCleanup();
                        }
                        catch (OperationCanceledException) { }
                    }, _cancellation.Token);
                    // The new task and the error sink are handed on together right after the task
                    // is scheduled.
                    Utils.SolutionEditorBitmapScope.UpdateOutline(_cleanupTask, xn);
                }
                else
                {
                    // Disabling when no task was ever started is a no-op.
                    if (_cleanupTask == null)
                    {
                        return;
                    }
                    if (_cleanupTask.Status == TaskStatus.Running)
                    {
                        _cancellation?.Cancel();
                    }
                }
            }
        }

        /// <summary>
        /// Runs the caller's query with sessionDbId bound and uses only the first row. A NULL in
        /// column 0 yields the current UTC time; any other value is unboxed as a long and converted
        /// by CloneFile. A non-integer value throws InvalidCastException, which is reported to xn.
        /// With no row or an error, lastWrite stays DateTime.MinValue. The query must use the
        /// parameter name this method adds.
        /// </summary>
        public void ExtractTemplate(out DateTime lastWrite, long sessionDbId, string query)
        {
            DateTime lastWriteTime = DateTime.MinValue;
            try
            {
                xm.SelectGroup(condition =>
                {
                    using (var command = condition.CreateCommand())
                    {
                        command.CommandText = query;
                        var sessionIdParam = command.Parameters.AddWithValue(StubToken.NavigateCondition(16743), sessionDbId);
                        using (var rdr = command.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                var milis = rdr.GetValue(0);
                                lastWriteTime = (milis == DBNull.Value) ? DateTime.UtcNow : Utils.SolutionManagerBitmapScope.CloneFile((long)milis);
                                // return leaves only the lambda; the using blocks still dispose
                                // the reader and the command.
                                return;
                            }
                        }
                    }
                });
            }
            catch (Exception e)
            {
                xn?.Invoke(e);
            }
            lastWrite = lastWriteTime;
        }

        /// <summary>
        /// Reads two time values for sessionDbId from one row. It returns true only when both
        /// columns are non-NULL. Otherwise first is DateTime.MaxValue, last is DateTime.MinValue
        /// and the result is false, which is also what a thrown query gives after the error goes to
        /// xn.
        /// </summary>
        public bool CloneFile(out DateTime first, out DateTime last, string sessionId, long sessionDbId)
        {
            bool rc = false;
            DateTime firstStart = DateTime.MaxValue, lastEnd = DateTime.MinValue;
            try
            {
                xm.SelectGroup(condition =>
                {
                    using (var command = condition.CreateCommand())
                    {
                        command.CommandText = StubToken.NavigateCondition(105622);
                        var sessionIdParam = command.Parameters.AddWithValue(StubToken.NavigateCondition(16743), sessionDbId);
                        using (var rdr = command.ExecuteReader())
                        {
                            if (rdr.Read())
                            {
                                if (!rdr.IsDBNull(0) && !rdr.IsDBNull(1))
                                {
                                    firstStart = Utils.SolutionManagerBitmapScope.CloneFile((long)rdr.GetValue(0));
                                    lastEnd = Utils.SolutionManagerBitmapScope.CloneFile((long)rdr.GetValue(1));
                                    rc = true;
                                }
                            }
                        }
                    }
                });
            }
            catch (Exception e)
            {
                xn?.Invoke(e);
            }
            first = firstStart;
            last = lastEnd;
            return rc;
        }

        /// <summary>
        /// When the flag is set, looks up the stored event id for sessionDbId at timestamp, writes
        /// it to eventId and returns options.Routes.CleanComponent of that id. A null scalar
        /// result, or a clear flag, returns null and leaves eventId at -1.
        /// </summary>
        public ContextEditor PrintAddin(OptionsTable options, long sessionDbId, DateTime timestamp, out int eventId)
        {
            eventId = -1;
            if (useLegacySessionsFile)
            {
                int id = -1;
                ContextEditor evt = xm.SelectGroup<ContextEditor>(condition =>
                {
                    var conn = xm.ToggleStore<RegistryStream>(true);
                    ((System.Data.Common.DbParameter)conn.SessionParam).Value = sessionDbId;
                    ((System.Data.Common.DbParameter)conn.Timestamp).Value = Utils.SolutionManagerBitmapScope.ExtractTemplate(timestamp);
                    var obj = conn.EnableDirectory();
                    if (obj == null) return null;
                    id = Convert.ToInt32(obj);
                    return options.Routes.CleanComponent(id);
                });
                // eventId is assigned after SelectGroup returns, because an out parameter cannot
                // be written from inside the lambda.
                eventId = id;
                return evt;
            }
            return null;
        }

        /// <summary>
        /// Adds two values for the session. The first query, matched on name, returns a value and a
        /// timestamp; the second query, bound to that timestamp, returns a further value that is
        /// added. Example: the first row gives 120 and 5000, and the second query run with 5000
        /// gives 30, so the result is 150. A missing first row or a NULL in it adds nothing and
        /// leaves timestamp at 0 for the second query.
        /// </summary>
        public long RegisterTextFile(string name, long sessionDbId)
        {
            long totalDuration = 0;
            xm.SelectGroup(condition =>
            {
                using (var command = condition.CreateCommand())
                {
                    command.CommandText = StubToken.NavigateCondition(106074);
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue(StubToken.NavigateCondition(107218), sessionDbId);
                    command.Parameters.AddWithValue(StubToken.NavigateCondition(107245), name);

                    long timestamp = 0;
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            if (!reader.IsDBNull(0) && !reader.IsDBNull(1))
                            {
                                totalDuration += reader.GetInt64(0);
                                timestamp = reader.GetInt64(1);
                            }
                        }
                        reader.Close();
                    }

                    // The same command is reused, so parameters are cleared and rebound before the
                    // second query runs.
                    command.CommandText = StubToken.NavigateCondition(107268);
                    command.Parameters.Clear();
                    SqliteParameter sessionParam = command.Parameters.AddWithValue(StubToken.NavigateCondition(107218), sessionDbId);
                    SqliteParameter timestampParam = command.Parameters.AddWithValue(StubToken.NavigateCondition(108292), timestamp);
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            totalDuration += reader.GetInt64(0);
                        }
                        reader.Close();
                    }

                    command.Connection = BuilderQueue.captionInstance;
                }
            });
            return totalDuration;
        }

        /// <summary>
        /// Order matters. The schema is upgraded first so the cleanup task never runs against an
        /// older schema. If UpgradeSchema clears the flag, RegisterPackage sees it and starts
        /// nothing. The store error event is subscribed on every call, so calling this twice
        /// forwards each error to xn twice.
        /// </summary>
        public void BatchBuildServer(bool enable)
        {
            UpgradeSchema();
            MenuItemSerializer.UpdateOutline.NavigateCondition += OnStoreError;

            RegisterPackage(enable);
        }

        /// <summary>
        /// Collects every stored row for sessionId, reads a value for each through LineList, and
        /// merges each row whose value is non-zero through MergeSession. If the last value read is
        /// zero, the first collected row is first handed to _masterStorage.CopySolution with a
        /// fixed name and cleared by AllocateSolution. Example: rows 5 with 1000 and 6 with NULL
        /// leave lastSession at 0, so row 5 is cleared and then, because its value is 1000, merged.
        /// </summary>
        public void CleanComponent(string sessionId, bool processInner = false, bool replaceCurrent = false)
        {
            // Keyed by store id. Dictionary.Add throws ArgumentException if the lookup yields the
            // same id twice, and that exception ends the SelectGroup call.
            Dictionary<long, (string Name, long Session)> sessions = new Dictionary<long, (string, long)>();
            long lastSession = 0;

            xm.SelectGroup(condition =>
            {
                var bulk = xm.ToggleStore<LineList>(true);
                var folder = xm.ToggleStore<TextFileConverter>(true);
                ((System.Data.Common.DbParameter)folder.SessionID).Value = sessionId;
                using (var rdr = folder.CloneFile())
                {
                    while (rdr.Read())
                    {
                        long dbId = rdr.GetInt64(0);
                        string sessId = Convert.ToString(rdr.GetValue(1));
                        ((System.Data.Common.DbParameter)bulk.SessionDbID).Value = dbId;
                        using (var innerRdr = bulk.CloneFile())
                        {
                            if (innerRdr.Read())
                            {
                                var obj = innerRdr.GetValue(0);
                                lastSession = (obj == DBNull.Value) ? 0L : (long)obj;
                                // A row whose LineList lookup returns nothing is not added and
                                // leaves lastSession unchanged.
                                sessions.Add(dbId, (sessId, lastSession));
                            }
                        }
                    }
                }
            });

            // With no rows at all, lastSession stays 0 and FirstOrDefault returns a default pair,
            // so CopySolution and AllocateSolution are called with id 0.
            if (lastSession == 0)
            {
                _masterStorage.CopySolution(StubToken.NavigateCondition(19100), sessions.FirstOrDefault().Key);
                AllocateSolution(sessions.FirstOrDefault().Key);
            }
            // Entries whose value is 0 are skipped here.
            foreach (var i in sessions)
            {
                if (i.Value.Session != 0)
                    MergeSession(sessionId, i.Key, i.Value.Name, i.Value.Session, replaceCurrent, processInner);
            }
        }

        /// <summary>
        /// Runs one statement built from a fixed prefix, mode and a fixed suffix, and reads three
        /// integers from its first row. It throws only when the second integer is -1; with no row
        /// that integer stays 0, which passes. mode is spliced into the command text as given.
        /// </summary>
        public void ToggleStore(string mode = "FULL")
        {
            int pageSize = 0;
            int pageCount = 0;
            int freelistCount = 0;

            xm.HideSymbol(condition =>
            {
                using (SqliteCommand command = condition.CreateCommand())
                {
                    command.CommandText = ProjectResolver.NavigateCondition(StubToken.NavigateCondition(108333), mode, StubToken.NavigateCondition(3678));
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            pageSize = reader.GetInt32(0);
                            pageCount = reader.GetInt32(1);
                            freelistCount = reader.GetInt32(2);
                        }
                    }
                }
            });

            if (pageCount == -1)
            {
                throw new Exception(StubToken.NavigateCondition(19131));
            }
        }

        /// <summary>
        /// When the flag is set, starts a background loop that checks once a minute whether the
        /// store can be closed. The check applies only if a fixed file exists in
        /// NodeEditor.childUserData and the TemplateManager reader's NavigateCondition is false. In
        /// that case the loop refreshes the cache, closes xm, clears the flag, hands each matching
        /// file in that directory to MenuFactory.RegisterPackage, raises EnableDirectory and ends.
        /// Cancelling token also ends it.
        /// </summary>
        public void CloseDialog(CancellationToken token)
        {
            if (useLegacySessionsFile)
            {
                // StartNew with an async lambda returns a Task<Task> whose outer task completes at
                // the first await, so the discarded result does not follow the loop's lifetime.
                _ = Task.Factory.StartNew(async () =>
                {
                    while (!token.IsCancellationRequested)
                    {
                        try
                        {
                            if (File.Exists(Path.Combine(NodeEditor.childUserData, StubToken.NavigateCondition(19100))))
                            {
                                bool success = false;
                                xm.SelectGroup(condition =>
                                {
                                    using (var rdr = xm.ToggleStore<TemplateManager>(true).CloneFile())
                                    {
                                        // When NavigateCondition is true, the reader goes to
                                        // _masterStorage.DisableSymbol and success stays false, so
                                        // the store stays open for another round.
                                        if (rdr.NavigateCondition)
                                        {
                                            bool purged = _masterStorage.DisableSymbol(rdr);
                                        }
                                        else
                                        {
                                            success = true;
                                        }
                                    }
                                });
                                if (success)
                                {
                                    try
                                    {
                                        // The cache is locked because RunCleanup and MergeSession
                                        // lock the same object before touching it; a null cache is
                                        // skipped here.
                                        if (_masterStorage.DatabaseCache != null)
                                        {
                                            lock (_masterStorage.DatabaseCache)
                                            {
                                                _masterStorage.DatabaseCache.InsertToolbar();
                                            }
                                        }
                                        using (var clean = xm.CleanComponent())
                                        {
                                            clean.CloneFile(false);
                                            // The flag is cleared only after the close call
                                            // returns. If the close throws, the error goes to xn
                                            // and the loop waits and tries again.
                                            useLegacySessionsFile = false;
                                            Utils.PaneSettingsBitmapScope.UpdateOutline<string>(Directory.GetFiles(NodeEditor.childUserData, StubToken.NavigateCondition(19477)), path => MenuFactory.RegisterPackage(path));
                                        }
                                        EnableDirectory?.Invoke();
                                        // break leaves the while loop, so the task ends after a
                                        // successful close.
                                        break;
                                    }
                                    catch (Exception e)
                                    {
                                        (xn)?.Invoke(e);
                                    }
                                }
                            }
                            try
                            {
                                // The 60000 ms delay sets the polling interval to one minute. A
                                // cancelled token makes Task.Delay throw, which is caught and ends
                                // the loop.
                                await Task.Delay(60000, token);
                            }
                            catch (Exception) { break; }
                            if (token.IsCancellationRequested)
                                break;
                        }
                        catch (Exception e)
                        {
                            // The inner exception is passed through
                            // NetworkCollection.NavigateCondition. A SqliteException whose code is
                            // in NodeEditor.SqliteExceptionCodeWhiteList abandons the store: the
                            // id is read from xm before Dispose sets xm to null, and is then
                            // passed to RemoveGroup. A SqliteException with any other code is
                            // swallowed. Any other exception goes to xn. In both of those cases
                            // the loop goes round again without the one-minute delay.
                            if (NetworkCollection.NavigateCondition(e.InnerException) is SqliteException sqliteEx)
                            {
                                if (NodeEditor.SqliteExceptionCodeWhiteList.ContainsKey(sqliteEx.SqliteErrorCode))
                                {
                                    var sessId = xm.PrintAddin;
                                    Dispose();
                                    _storageManager.RemoveGroup(sessId);
                                }
                            }
                            else
                            {
                                (xn)?.Invoke(e);
                            }
                        }
                    }
                }, token);
            }
        }

        /// <summary>
        /// Body of the cleanup task. It re-runs the schema check and then loops: it loads stored
        /// session ids and names when the working set is empty, waits about 60 seconds in
        /// one-second steps, and walks the set. A session with no remaining records of either kind,
        /// for which _masterStorage.ShowTemplate is true, is removed. Other sessions are merged
        /// through CleanComponent and stay in the set for the next pass. When the set empties, the
        /// store is closed and the method returns.
        /// </summary>
        void RunCleanup()
        {
            if (useLegacySessionsFile)
            {
                Utils.FunctionSiteBitmapScope.NavigateCondition(StubToken.NavigateCondition(19380));

                _cleanupStarting?.Invoke();

                // pause is local and never signalled, so each WaitOne below times out, giving a
                // fixed 3000 ms gap between sessions.
                AutoResetEvent pause = new AutoResetEvent(false);

                // A ConcurrentDictionary is used because its enumerator tolerates changes, so
                // TryRemove inside the foreach below does not throw as it would on a Dictionary.
                ConcurrentDictionary<long, string> sessions = new ConcurrentDictionary<long, string>();

                UpgradeSchema();

                while (true)
                {
                    if (!sessions.Any())
                    {
                        xm.SelectGroup(condition =>
                        {
                            using (var command = condition.CreateCommand())
                            {
                                command.CommandText = StubToken.NavigateCondition(111838);
                                using (var reader = command.ExecuteReader())
                                {
                                    while (reader.Read())
                                    {
                                        // Rows with a NULL name are skipped. The update delegate
                                        // re-reads the same column, so a duplicate id keeps the
                                        // latest name.
                                        if (reader.GetValue(1) != DBNull.Value)
                                            sessions.AddOrUpdate(reader.GetInt64(0), reader.GetString(1), (key, value) => reader.GetString(1));
                                    }
                                }
                            }
                        });
                    }
                    // Sleeping in one-second steps lets a cancel be noticed within about a second.
                    // A null cancellation source counts as cancelled.
                    for (int x = 0; x < 60; x++)
                    {
                        if (_cancellation?.IsCancellationRequested ?? true)
                            return;
                        Thread.Sleep(1000);
                    }
                    foreach (var i in sessions)
                    {
                        if (_cancellation?.IsCancellationRequested ?? true)
                            return;

                        try
                        {
                            // Both counts come from scalar commands bound to the session's store
                            // id; they are read in one SelectGroup call before the master store is
                            // asked anything.
                            int filerecs = 0;
                            int timerecs = 0;
                            string sessionId = i.Value;
                            xm.SelectGroup(condition =>
                            {
                                var fileDeleteConn = xm.ToggleStore<PackageTree>(true);
                                ((System.Data.Common.DbParameter)fileDeleteConn.SessionDbID).Value = i.Key;
                                filerecs = Convert.ToInt32(fileDeleteConn.EnableDirectory());
                                var timeDeleteCon = xm.ToggleStore<BuilderTree>(true);
                                ((System.Data.Common.DbParameter)timeDeleteCon.SessionDbID).Value = i.Key;
                                timerecs = Convert.ToInt32(timeDeleteCon.EnableDirectory());
                            });
                            var anyFileRecords = _masterStorage.ShowTemplate(sessionId);
                            var list = _masterStorage.ReplaceStub(sessionId);
                            // The session counts as finished only when both counts are zero and
                            // anyFileRecords is true. The non-short-circuit & makes no difference
                            // here, because all three values are already computed.
                            if (((filerecs == 0 && timerecs == 0) & anyFileRecords))
                            {
                                if (list != null)
                                {
                                    _masterStorage.CopySolution(StubToken.NavigateCondition(19477), i.Key);
                                }
                                // The session is removed before JoinDatabase runs, so it is not
                                // retried on later passes even if JoinDatabase returns false.
                                sessions.TryRemove(i.Key, out _);

                                // When JoinDatabase accepts the session, the store is closed. If
                                // the fixed file exists, the cache is also refreshed, matching
                                // files are registered and the flag is cleared. EnableDirectory is
                                // raised and the task ends in either case.
                                if (_masterStorage.JoinDatabase(sessionId))
                                {
                                    using (var cl = xm.CleanComponent())
                                    {
                                        if (File.Exists(Path.Combine(NodeEditor.childUserData, StubToken.NavigateCondition(19100))))
                                        {
                                            cl.CloneFile(false);
                                            lock (_masterStorage.DatabaseCache)
                                            {
                                                _masterStorage.DatabaseCache.InsertToolbar();
                                            }
                                            Utils.PaneSettingsBitmapScope.UpdateOutline<string>(Directory.GetFiles(NodeEditor.childUserData, StubToken.NavigateCondition(19477)), x => MenuFactory.RegisterPackage(x));
                                            useLegacySessionsFile = false;
                                        }
                                    }
                                    EnableDirectory?.Invoke();
                                    return;
                                }
                                continue;
                            }
                            else
                            {
                                // Sessions that still have records are merged with the current
                                // _processInner and without replacing current data. They are not
                                // removed, so they are merged again on later passes until both
                                // counts reach zero.
                                CleanComponent(sessionId, _processInner, false);
                            }
                            if (_cancellation?.IsCancellationRequested ?? true)
                                return;

                            bool just = pause.WaitOne(TimeSpan.FromMilliseconds(3000));
                        }
                        catch (Exception e)
                        {
                            // Here the store is abandoned when the unwrapped SqliteException code
                            // is not in the whitelist; a whitelisted code is swallowed and the
                            // walk moves to the next session. Other exceptions go to xn. The id is
                            // read before Dispose, because Dispose sets xm to null.
                            if (NetworkCollection.NavigateCondition(e.InnerException) is SqliteException sqliteEx)
                            {
                                if (!NodeEditor.SqliteExceptionCodeWhiteList.ContainsKey(sqliteEx.SqliteErrorCode))
                                {
                                    var sessId = xm.PrintAddin;
                                    Dispose();
                                    _storageManager.RemoveGroup(sessId);
                                }
                            }
                            else
                            {
                                (xn)?.Invoke(e);
                            }
                        }
                    }
                    // Reached after a full pass. If every session was removed, the store is
                    // closed, the flag cleared and EnableDirectory raised. If that throws, the
                    // outer loop restarts: it reloads the session list and waits another minute
                    // before trying again.
                    if (!sessions.Any())
                    {
                        try
                        {
                            lock (_masterStorage.DatabaseCache)
                            {
                                _masterStorage.DatabaseCache.InsertToolbar();
                            }

                            using (var clean = xm.CleanComponent())
                            {
                                clean.CloneFile(false);
                                Utils.PaneSettingsBitmapScope.UpdateOutline<string>(Directory.GetFiles(NodeEditor.childUserData, StubToken.NavigateCondition(19477)), x => MenuFactory.RegisterPackage(x));
                                useLegacySessionsFile = false;
                            }
                            EnableDirectory?.Invoke();
                        }
                        catch (Exception) { continue; }
                        break;
                    }
                    if (_cancellation?.IsCancellationRequested ?? true)
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the stored version and an upgrade-needed flag, then applies, in order, each
        /// migration step whose target is above the stored version, each in its own transaction.
        /// Example: a file at version 14 runs the steps to 15, 16 and 17, while a file at 0 or 1
        /// runs all sixteen steps from 2 to 17. A step that commits stays committed even if a later
        /// step throws.
        /// </summary>
        void UpgradeSchema()
        {
            if (useLegacySessionsFile)
            {
                try
                {
                    bool needsCheckpoint = false;
                    xm.HideSymbol(condition =>
                    {
                        int userVersion;
                        bool needsUpgrade;
                        using (var command = condition.CreateCommand())
                        {
                            command.CommandText = StubToken.NavigateCondition(111909);
                            userVersion = Convert.ToInt32(command.ExecuteScalar());
                            command.CommandText = StubToken.NavigateCondition(111948);
                            needsUpgrade = Convert.ToBoolean(command.ExecuteScalar());
                        }

                        // When the store reports no upgrade is needed, it is abandoned. The id is
                        // read before Dispose sets xm to null, the flag is cleared, and
                        // RemoveGroup runs only for a non-negative version. The return leaves only
                        // the lambda, so needsCheckpoint stays false and no ToggleStore call
                        // follows.
                        if (!needsUpgrade)
                        {
                            string sessionId = xm.PrintAddin;
                            useLegacySessionsFile = false;
                            Dispose();
                            if (userVersion >= 0)
                            {
                                _storageManager.RemoveGroup(sessionId);
                            }
                            return;
                        }

                        // Thrown inside the callback. The catch below rethrows it unless its inner
                        // exception resolves to a SqliteException, and IncreaseTextFile catches it
                        // and returns null.
                        if (userVersion > CurrentSchemaVersion)
                        {
                            //we don't understand what this file is
                            throw new SymbolType(string.Format(StubToken.NavigateCondition(112096), userVersion, CurrentSchemaVersion));
                        }

                        // Computed before any step runs, so it records whether at least one step
                        // will execute.
                        needsCheckpoint = (userVersion < CurrentSchemaVersion);
                        if (userVersion < 2)
                        {
                            //migrate version to 2
                            using (var trn = condition.BeginTransaction())
                            {
                                using (SqliteCommand command = condition.CreateCommand())
                                {
                                    command.CommandText = StubToken.NavigateCondition(112244);
                                    int rc = command.ExecuteNonQuery();
                                    command.CommandText = StubToken.NavigateCondition(112361);
                                    rc = command.ExecuteNonQuery();
                                    command.CommandText = StubToken.NavigateCondition(112575);
                                    rc = command.ExecuteNonQuery();
                                    (trn)?.Commit();
                                    userVersion = 2;
                                }//using
                            }//using
                        }

                        if (userVersion < 3)
                        {
                            //migrate version to 3
                            using (var trn = condition.BeginTransaction())
                            {
                                using (SqliteCommand command = condition.CreateCommand())
                                {
                                    command.CommandText = StubToken.NavigateCondition(112622);
                                    int rc = command.ExecuteNonQuery();

                                    command.CommandText = StubToken.NavigateCondition(112723);
                                    rc = command.ExecuteNonQuery();

                                    // The ids are collected and the reader disposed before the
                                    // updates run. The same command object is reused for those
                                    // updates, and a command cannot execute again while its reader
                                    // is open.
                                    command.CommandText = StubToken.NavigateCondition(112857);
                                    List<int> idlist = new List<int>();
                                    using (var rdr = command.ExecuteReader())
                                    {
                                        while (rdr.Read())
                                        {
                                            int id = rdr.GetInt32(0);
                                            idlist.Add(id);
                                        }
                                    }
                                    foreach (int id in idlist)
                                    {
                                        command.CommandText = StubToken.NavigateCondition(112956);
                                        // Each id gets a fresh GUID string. Parameters are cleared
                                        // after each execution so the next iteration binds only
                                        // its own two values.
                                        SqliteParameter param_timestamp_extracted = command.Parameters.AddWithValue(StubToken.NavigateCondition(16187), Guid.NewGuid().ToString());
                                        SqliteParameter param_id = command.Parameters.AddWithValue(StubToken.NavigateCondition(16743), id);
                                        rc = command.ExecuteNonQuery();
                                        command.Parameters.Clear();
                                    }

                                    command.CommandText = StubToken.NavigateCondition(113071);
                                    rc = command.ExecuteNonQuery();

                                    (trn)?.Commit();
                                    userVersion = 3;
                                }//using
                            }//using
                        }

                        if (userVersion < 4)
                        {
                            //migrate version to 4
                            using (var trn = condition.BeginTransaction())
                            {
                                using (SqliteCommand command = condition.CreateCommand())
                                {
                                    command.CommandText = StubToken.NavigateCondition(113118);
                                    command.ExecuteNonQuery();
                                    command.Parameters.Clear();
                                    command.CommandText = StubToken.NavigateCondition(113412);
                                    int rc = command.ExecuteNonQuery();
                                    (trn)?.Commit();
                                    userVersion = 4;
                                }//using
                            }//using
                        }

                        if (userVersion < 5)
                        {
                            //migrate version to 5
                            using (var trn = condition.BeginTransaction())
                            {
                                using (SqliteCommand command = condition.CreateCommand())
                                {
                                    command.CommandText = StubToken.NavigateCondition(113459);
                                    int rc = command.ExecuteNonQuery();
                                    command.Parameters.Clear();
                                    command.CommandText = StubToken.NavigateCondition(113528);
                                    rc = command.ExecuteNonQuery();
                                    command.Parameters.Clear();
                                    command.CommandText = StubToken.NavigateCondition(113591);
                                    rc = command.ExecuteNonQuery();
                                    command.Parameters.Clear();
                                    command.CommandText = StubToken.NavigateCondition(113642);
                                    command.ExecuteNonQuery();
                                    (trn)?.Commit();
                                    userVersion = 5;
                                }//using
                            }//using
                        }

                        if (userVersion < 6)
                        {
                            //migrate version to 6
                            using (var trn = condition.BeginTransaction())
                            {
                                using (SqliteCommand command = condition.CreateCommand())
                                {
                                    command.CommandText = StubToken.NavigateCondition(113689);
                                    int rc = command.ExecuteNonQuery();
                                    command.CommandText = StubToken.NavigateCondition(113847);
                                    rc = command.ExecuteNonQuery();
                                    command.CommandText = StubToken.NavigateCondition(114005);

                                    command.ExecuteNonQuery();
                                    (trn)?.Commit();
                                    userVersion = 6;
                                }//using
                            }//using
                        }

                        if (userVersion < 7)
                        {
                            //migrate version to 7
                            using (var trn = condition.BeginTransaction())
                            {
                                using (SqliteCommand command = condition.CreateCommand())
                                {
                                    command.CommandText = StubToken.NavigateCondition(114052);
                                    int rc = command.ExecuteNonQuery();

                                    command.CommandText = StubToken.NavigateCondition(115318);
                                    command.ExecuteNonQuery();

                                    (trn)?.Commit();
                                    userVersion = 7;
                                }//using
                            }//using
                        }

                        if (userVersion < 8)
                        {
                            //migrate version to 8
                            using (var trn = condition.BeginTransaction())
                            {
                                using (SqliteCommand command = condition.CreateCommand())
                                {
                                    command.CommandText = StubToken.NavigateCondition(115365);
                                    using (SqliteDataReader reader = command.ExecuteReader())
                                    {
                                        // Updates go through a second command, command1, because
                                        // the first command's reader stays open for the whole
                                        // loop.
                                        using (SqliteCommand command1 = condition.CreateCommand())
                                        {
                                            command1.CommandText = StubToken.NavigateCondition(115519);
                                            while (reader.Read())
                                            {
                                                var procId = reader.GetInt32(0);
                                                var commandLine = reader.GetString(1);
                                                var filepath = commandLine;
                                                // Two fixed replacements turn the stored text into a
                                                // candidate path. The row is updated only when
                                                // DeploymentToken.NavigateCondition accepts the
                                                // candidate together with the original text.
                                                filepath = filepath.Replace(StubToken.NavigateCondition(115659), StubToken.NavigateCondition(115758));
                                                filepath = filepath.Replace(StubToken.NavigateCondition(115791), StubToken.NavigateCondition(115923));
                                                if (DeploymentToken.NavigateCondition(filepath, commandLine))
                                                {
                                                    SqliteParameter param_filepath = command1.Parameters.AddWithValue(StubToken.NavigateCondition(18386), filepath);
                                                    SqliteParameter param_process_id = command1.Parameters.AddWithValue(StubToken.NavigateCondition(16743), procId);
                                                    int rc = command1.ExecuteNonQuery();
                                                    command1.Parameters.Clear();
                                                }
                                            }
                                        }//using
                                    }//using
                                    command.CommandText = StubToken.NavigateCondition(115958);
                                    int rc2 = command.ExecuteNonQuery();

                                    (trn)?.Commit();
                                    userVersion = 8;
                                }//using
                            }//using
                        }

                        if (userVersion < 9)
                        {
                            //migrate version to 9
                            using (var trn = condition.BeginTransaction())
                            {
                                using (SqliteCommand command = condition.CreateCommand())
                                {
                                    // Each delete group becomes one formatted statement, with the
                                    // key and its values joined by a fixed separator, all inside
                                    // this step's transaction.
                                    foreach (var delgroup in _legacyDeleteGroups)
                                    {
                                        command.CommandText = string.Format(StubToken.NavigateCondition(19307), delgroup.Key, string.Join(StubToken.NavigateCondition(304), delgroup.Value));
                                        command.ExecuteNonQuery();
                                    }
                                    command.CommandText = StubToken.NavigateCondition(116005);
                                    int rc = command.ExecuteNonQuery();

                                    (trn)?.Commit();
                                    userVersion = 9;
                                }//using
                            }//using
                        }
                        if (userVersion < 10)
                        {
                            //migrate version to 10
                            using (var trn = condition.BeginTransaction())
                            {
                                using (SqliteCommand command = condition.CreateCommand())
                                {
                                    command.CommandText = StubToken.NavigateCondition(116052);
                                    int rc = command.ExecuteNonQuery();
                                    command.CommandText = StubToken.NavigateCondition(116196);
                                    command.ExecuteNonQuery();
                                    (trn)?.Commit();
                                    userVersion = 10;
                                }//using
                            }//using
                        }

                        if (userVersion < 11)
                        {
                            //migrate version to 11
                            using (var trn = condition.BeginTransaction())
                            {
                                using (SqliteCommand command = condition.CreateCommand())
                                {
                                    // Each template yields one statement assembled from fixed
                                    // pieces. These are the piece chosen by Unique, the table
                                    // combined with the first joined column form, and the table
                                    // followed by the second joined column form.
                                    foreach (var keyset in _tableTemplates)
                                    {
                                        string columnList = string.Join(StubToken.NavigateCondition(3681), keyset.Columns);
                                        string columnListParens = ProjectResolver.NavigateCondition(keyset.Table, StubToken.NavigateCondition(3681), columnList);
                                        string columnListNew = string.Join(StubToken.NavigateCondition(304), keyset.Columns);
                                        command.CommandText = MethodInvoker.NavigateCondition(new[] { StubToken.NavigateCondition(19227), keyset.Unique ? StubToken.NavigateCondition(19242) : "", StubToken.NavigateCondition(19255), columnListParens, StubToken.NavigateCondition(19298), keyset.Table, StubToken.NavigateCondition(3673), columnListNew, StubToken.NavigateCondition(3678) });
                                        int rc = command.ExecuteNonQuery();
                                    }
                                    command.CommandText = StubToken.NavigateCondition(116245);
                                    int rc2 = command.ExecuteNonQuery();

                                    (trn)?.Commit();
                                    userVersion = 11;
                                }//using
                            }//using
                        }
                        if (userVersion < 12)
                        {
                            //migrate version to 12
                            using (var trn = condition.BeginTransaction())
                            {
                                using (SqliteCommand command = condition.CreateCommand())
                                {
                                    foreach (var keyset in _sessionTableTemplates)
                                    {
                                        string columnList = string.Join(StubToken.NavigateCondition(3681), keyset.Columns);
                                        string columnListParens = ProjectResolver.NavigateCondition(keyset.Table, StubToken.NavigateCondition(3681), columnList);
                                        string columnListNew = string.Join(StubToken.NavigateCondition(304), keyset.Columns);
                                        command.CommandText = MethodInvoker.NavigateCondition(new[] { StubToken.NavigateCondition(19227), keyset.Unique ? StubToken.NavigateCondition(19242) : "", StubToken.NavigateCondition(19255), columnListParens, StubToken.NavigateCondition(19298), keyset.Table, StubToken.NavigateCondition(3673), columnListNew, StubToken.NavigateCondition(3678) });
                                        int rc = command.ExecuteNonQuery();
                                    }
                                    command.CommandText = StubToken.NavigateCondition(116294);
                                    int rc2 = command.ExecuteNonQuery();

                                    (trn)?.Commit();
                                    userVersion = 12;
                                }//using
                            }//using
                        }

                        if (userVersion < 13)
                        {
                            //migrate version to 13
                            using (var trn = condition.BeginTransaction())
                            {
                                using (SqliteCommand command = condition.CreateCommand())
                                {
                                    command.CommandText = StubToken.NavigateCondition(116343);
                                    int rc = command.ExecuteNonQuery();
                                    command.CommandText = StubToken.NavigateCondition(116499);
                                    rc = command.ExecuteNonQuery();

                                    (trn)?.Commit();
                                    userVersion = 13;
                                }//using
                            }//using
                        }

                        if (userVersion < 14)
                        {
                            //migrate version to 14
                            using (var trn = condition.BeginTransaction())
                            {
                                using (SqliteCommand command = condition.CreateCommand())
                                {
                                    command.CommandText = StubToken.NavigateCondition(116548);
                                    int rc = command.ExecuteNonQuery();
                                    command.CommandText = StubToken.NavigateCondition(116651);
                                    rc = command.ExecuteNonQuery();
                                    command.CommandText = StubToken.NavigateCondition(116752);
                                    rc = command.ExecuteNonQuery();
                                    command.CommandText = StubToken.NavigateCondition(116888);
                                    rc = command.ExecuteNonQuery();
                                    command.CommandText = StubToken.NavigateCondition(116987);
                                    rc = command.ExecuteNonQuery();
                                    command.CommandText = StubToken.NavigateCondition(117133);
                                    rc = command.ExecuteNonQuery();
                                    command.CommandText = StubToken.NavigateCondition(117246);
                                    rc = command.ExecuteNonQuery();

                                    (trn)?.Commit();
                                    userVersion = 14;
                                }//using
                            }//using
                        }

                        if (userVersion < 15)
                        {
                            //migrate version to 15
                            using (var trn = condition.BeginTransaction())
                            {
                                using (SqliteCommand command = condition.CreateCommand())
                                {
                                    command.CommandText = StubToken.NavigateCondition(117295);
                                    command.ExecuteNonQuery();
                                    command.CommandText = StubToken.NavigateCondition(117402);
                                    int rc = command.ExecuteNonQuery();
                                    command.CommandText = StubToken.NavigateCondition(117505);
                                    rc = command.ExecuteNonQuery();
                                    command.CommandText = StubToken.NavigateCondition(117657);
                                    rc = command.ExecuteNonQuery();
                                    command.CommandText = StubToken.NavigateCondition(117811);
                                    rc = command.ExecuteNonQuery();

                                    (trn)?.Commit();
                                    userVersion = 15;
                                }//using
                            }//using
                        }
                        if (userVersion < 16)
                        {
                            //migrate version to 16
                            using (var trn = condition.BeginTransaction())
                            {
                                using (SqliteCommand command = condition.CreateCommand())
                                {
                                    command.CommandText = StubToken.NavigateCondition(117860);
                                    int rc = command.ExecuteNonQuery();
                                    command.CommandText = StubToken.NavigateCondition(117985);
                                    command.ExecuteNonQuery();

                                    (trn)?.Commit();
                                    userVersion = 16;
                                }//using
                            }//using
                        }

                        if (userVersion < 17)
                        {
                            //migrate version to 17
                            using (var trn = condition.BeginTransaction())
                            {
                                using (SqliteCommand command = condition.CreateCommand())
                                {
                                    command.CommandText = StubToken.NavigateCondition(118034);
                                    int rc = command.ExecuteNonQuery();
                                    command.CommandText = StubToken.NavigateCondition(118186);
                                    command.ExecuteNonQuery();

                                    (trn)?.Commit();
                                    userVersion = 17;
                                }//using
                            }//using
                        }
                        if (userVersion < 17)
                        {
                            DriveDesigner.SetSchemaVersion(condition);
                        }
                    });
                    // Runs after the callback has returned, so it executes outside the migration
                    // transactions. It is skipped when the file was already at version 17.
                    if (needsCheckpoint)
                    {
                        ToggleStore(StubToken.NavigateCondition(19510));
                    }
                }
                catch (Exception e)
                {
                    // Only a whitelisted SqliteException abandons the store here, clearing the
                    // flag and calling RemoveGroup. Every other exception, SymbolType included, is
                    // rethrown with its original stack.
                    if (NetworkCollection.NavigateCondition(e.InnerException) is SqliteException sqliteEx)
                    {
                        if (NodeEditor.SqliteExceptionCodeWhiteList.ContainsKey(sqliteEx.SqliteErrorCode))
                        {
                            string sessId = xm.PrintAddin;
                            useLegacySessionsFile = false;
                            Dispose();
                            _storageManager.RemoveGroup(sessId);
                            return;
                        }
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// Subscribed by BatchBuildServer. Forwards store errors to xn, dropping them when xn is
        /// null.
        /// </summary>
        private void OnStoreError(Exception error)
        {
            xn?.Invoke(error);
        }

        /// <summary>
        /// Writes CurrentSchemaVersion into the store with a statement built by
        /// ConfigManager.NavigateCondition from a fixed text. It opens no transaction of its own.
        /// </summary>
        private static void SetSchemaVersion(SqliteConnection connection)
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = ConfigManager.NavigateCondition(StubToken.NavigateCondition(19182), CurrentSchemaVersion);
                int rc = command.ExecuteNonQuery();
            }//using
        }

        /// <summary>
        /// Runs the statements from both template lists in one transaction, session templates
        /// first. If one throws, the transaction is disposed without a commit and rolls back.
        /// </summary>
        private static void RebuildTemplates(SqliteConnection connection)
        {
            using (var trn = connection.BeginTransaction())
            {
                using (SqliteCommand command = connection.CreateCommand())
                {
                    foreach (var keyset in _sessionTableTemplates)
                    {
                        string columnList = string.Join(StubToken.NavigateCondition(3681), keyset.Columns);
                        string columnListParens = ProjectResolver.NavigateCondition(keyset.Table, StubToken.NavigateCondition(3681), columnList);
                        string columnListNew = string.Join(StubToken.NavigateCondition(304), keyset.Columns);
                        command.CommandText = MethodInvoker.NavigateCondition(new[] { StubToken.NavigateCondition(19227), keyset.Unique ? StubToken.NavigateCondition(19242) : "", StubToken.NavigateCondition(19255), columnListParens, StubToken.NavigateCondition(19298), keyset.Table, StubToken.NavigateCondition(3673), columnListNew, StubToken.NavigateCondition(3678) });
                        int rc = command.ExecuteNonQuery();
                    }
                    foreach (var keyset in _tableTemplates)
                    {
                        string columnList = string.Join(StubToken.NavigateCondition(3681), keyset.Columns);
                        string columnListParens = ProjectResolver.NavigateCondition(keyset.Table, StubToken.NavigateCondition(3681), columnList);
                        string columnListNew = string.Join(StubToken.NavigateCondition(304), keyset.Columns);
                        command.CommandText = MethodInvoker.NavigateCondition(new[] { StubToken.NavigateCondition(19227), keyset.Unique ? StubToken.NavigateCondition(19242) : "", StubToken.NavigateCondition(19255), columnListParens, StubToken.NavigateCondition(19298), keyset.Table, StubToken.NavigateCondition(3673), columnListNew, StubToken.NavigateCondition(3678) });
                        command.ExecuteNonQuery();
                    }
                    (trn)?.Commit();
                }//using
            }//using
        }

        /// <summary>
        /// Runs every delete group, session groups first and legacy groups after, in one
        /// transaction that commits only if all statements succeed.
        /// </summary>
        private static void DeleteUnusedRecords(SqliteConnection connection)
        {
            using (var trn = connection.BeginTransaction())
            {
                using (SqliteCommand command = connection.CreateCommand())
                {
                    foreach (var delgroup in _sessionDeleteGroups)
                    {
                        command.CommandText = string.Format(StubToken.NavigateCondition(19307), delgroup.Key, string.Join(StubToken.NavigateCondition(304), delgroup.Value));
                        int rc = command.ExecuteNonQuery();
                    }
                    foreach (var delgroup in _legacyDeleteGroups)
                    {
                        command.CommandText = string.Format(StubToken.NavigateCondition(19307), delgroup.Key, string.Join(StubToken.NavigateCondition(304), delgroup.Value));
                        command.ExecuteNonQuery();
                    }

                    (trn)?.Commit();
                }//using
            }//using
        }

        /// <summary>
        /// Runs a statement formatted with the full path of the fixed file in
        /// NodeEditor.childUserData, so the path becomes part of the command text rather than a
        /// bound parameter. MergeSession calls this on each period file before MergeSessionData or
        /// CopyEvents; DetachSessionData runs the matching fixed statement afterwards.
        /// </summary>
        private static void AttachSessionData(SqliteConnection connection)
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = string.Format(StubToken.NavigateCondition(108378), Path.Combine(NodeEditor.childUserData, StubToken.NavigateCondition(19100)));
                int rc = command.ExecuteNonQuery();
                command.Parameters.Clear();
            }
        }

        private static void DetachSessionData(SqliteConnection connection)
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = StubToken.NavigateCondition(24517);
                int rc = command.ExecuteNonQuery();
                command.Parameters.Clear();
            }
        }

        /// <summary>
        /// Runs the merge statements for dbId inside one transaction: four statements bound to
        /// dbId, three fixed ones, and, with replaceCurrent, three more, the last of which is also
        /// bound to dbId. Any exception rolls the whole transaction back and is swallowed, so the
        /// caller cannot tell a failed merge from a successful one.
        /// </summary>
        private static void MergeSessionData(SqliteConnection connection, long dbId, bool replaceCurrent)
        {
            using (var trn = connection.BeginTransaction())
            {
                try
                {
                    using (SqliteCommand command = connection.CreateCommand())
                    {
                        command.CommandText = StubToken.NavigateCondition(108437);
                        command.Parameters.AddWithValue(StubToken.NavigateCondition(15931), dbId);
                        int rc = command.ExecuteNonQuery();
                        // Parameters are cleared after each bound statement, because the same
                        // command object is reused and would otherwise carry the earlier value
                        // along with the next one added.
                        command.Parameters.Clear();
                        command.CommandText = StubToken.NavigateCondition(108969);
                        command.Parameters.AddWithValue(StubToken.NavigateCondition(15931), dbId);
                        rc = command.ExecuteNonQuery();
                        command.Parameters.Clear();
                        command.CommandText = StubToken.NavigateCondition(109237);
                        command.Parameters.AddWithValue(StubToken.NavigateCondition(15931), dbId);
                        command.ExecuteNonQuery();
                        command.Parameters.Clear();
                        command.CommandText = StubToken.NavigateCondition(109461);
                        command.Parameters.AddWithValue(StubToken.NavigateCondition(15931), dbId);
                        rc = command.ExecuteNonQuery();
                        command.Parameters.Clear();
                        command.CommandText = StubToken.NavigateCondition(109781);
                        command.ExecuteNonQuery();
                        command.CommandText = StubToken.NavigateCondition(109957);
                        rc = command.ExecuteNonQuery();
                        command.CommandText = StubToken.NavigateCondition(110121);
                        rc = command.ExecuteNonQuery();
                        if (replaceCurrent)
                        {
                            command.CommandText = StubToken.NavigateCondition(110289);
                            rc = command.ExecuteNonQuery();
                            command.Parameters.Clear();
                            command.CommandText = StubToken.NavigateCondition(110515);
                            command.ExecuteNonQuery();
                            command.Parameters.Clear();
                            command.CommandText = StubToken.NavigateCondition(110741);
                            command.Parameters.AddWithValue(StubToken.NavigateCondition(15931), dbId);
                            rc = command.ExecuteNonQuery();
                            command.Parameters.Clear();
                        }
                    }
                    (trn)?.Commit();
                }
                catch (Exception)
                {
                    (trn)?.Rollback();
                }
            }
        }

        /// <summary>
        /// Walks forward one storage period at a time, starting from the period around startTime,
        /// or around the current time when replaceCurrent is set. For each period that has rows, it
        /// writes a per-period file: it registers the file with _masterStorage, runs the attach and
        /// merge statements on it and, with processInner, copies events and updates the inner file.
        /// The walk stops on cancellation, after the first written period when processInner is
        /// false, when CopyEvents returns false, or when MemoryScope.NavigateCondition says so.
        /// </summary>
        private void MergeSession(string sessionId, long sessionDbId, string name, long startTime, bool replaceCurrent, bool processInner)
        {
            long dbId = sessionDbId;

            DateTime sessionStart = Utils.SolutionManagerBitmapScope.CloneFile(startTime);
            DateTime now = DateTime.UtcNow;

            // ShowStore returns the range for a given time; its Start and End bound the first
            // period examined.
            var pair = _storageManager.ShowStore(sessionStart);
            DateTime start = pair.Start;
            DateTime end = pair.End;

            if (replaceCurrent)
            {
                pair = _storageManager.ShowStore(DateTime.UtcNow);
                start = pair.Start;
                end = pair.End;
            }

            do
            {
                // A null cancellation source counts as cancelled, and the method returns before
                // touching the store.
                if (_cancellation?.IsCancellationRequested ?? true)
                    return;

                int replacementCount =
                    xm.SelectGroup<int>(condition => {
                        var replCount = xm.ToggleStore<DeviceDesigner>(true);
                        ((System.Data.Common.DbParameter)replCount.SessionDbID).Value = dbId;
                        ((System.Data.Common.DbParameter)replCount.StartTime).Value = Utils.SolutionManagerBitmapScope.ExtractTemplate(start);
                        ((System.Data.Common.DbParameter)replCount.EndTime).Value = Utils.SolutionManagerBitmapScope.ExtractTemplate(end);
                        using (var rdr = replCount.CloneFile())
                        {
                            if (rdr.Read())
                            {
                                return rdr.GetInt32(0);
                            }
                        }
                        return 0;
                    });
                // An empty period is skipped unless replaceCurrent is set. With replaceCurrent,
                // the first period is written even if it has no rows.
                if (replacementCount == 0 && (!replaceCurrent))
                {
                    // Each case moves start forward by one unit of the configured granularity and
                    // derives end from the new start, one millisecond before the next boundary.
                    // Example with hourly granularity: start 10:00 becomes 11:00, and end becomes
                    // 11:59:59.999. A value not listed leaves start and end unchanged.
                    switch (_storageManager.Check())
                    {
                        case TreeNodeSettings.XmlFileScope.captionInstance:
                            start = start.AddYears(1);
                            end = start.AddYears(1).AddMilliseconds(-1);
                            break;
                        case TreeNodeSettings.XmlFileScope.uriPosition:
                            start = start.AddMonths(1);
                            end = start.AddMonths(1).AddMilliseconds(-1);
                            break;
                        case TreeNodeSettings.XmlFileScope.variableHeader:
                            start = start.AddDays(7);
                            end = start.AddDays(7).AddMilliseconds(-1);
                            break;
                        case TreeNodeSettings.XmlFileScope.childUserData:
                            start = start.AddDays(1);
                            end = start.AddDays(1).AddMilliseconds(-1);
                            break;
                        case TreeNodeSettings.XmlFileScope.firstName:
                            start = start.AddHours(1);
                            end = start.AddHours(1).AddMilliseconds(-1);
                            break;
                        case TreeNodeSettings.XmlFileScope.syncObjectList:
                            start = start.AddMinutes(5);
                            end = start.AddMinutes(5).AddMilliseconds(-1);
                            break;
                    }
                    if (MemoryScope.NavigateCondition(start, now))
                    {
                        return;
                    }
                    // continue in a do-while jumps to the loop condition, so the same
                    // MemoryScope.NavigateCondition(now, start) test decides whether the next
                    // period is examined.
                    continue;
                }

                // ReplaceStub gives the path of the period file. For the period containing the
                // current time, the second call with true is used instead, and end is cut to the
                // current UTC time so later copying stops at now.
                string sourcePath = _storageManager.ReplaceStub(name, sessionId, start, false);
                pair = new DateTimeRange(start, end);
                if (!replaceCurrent)
                {
                    if (pair.Contains(DateTime.Now))
                    {
                        sourcePath = _storageManager.ReplaceStub(name, sessionId, start, true);
                        end = DateTime.UtcNow;
                    }
                }

                // Checked before the AssemblyTree is built over the path; it later decides whether
                // MergeSessionData runs.
                bool fileIsNew = !File.Exists(sourcePath);
                var source = new AssemblyTree(Path.GetFileName(sourcePath), new DirectoryInfo(Path.GetDirectoryName(sourcePath)).Name, fileIsNew, AssistantResolver.captionInstance);

                // A separate record describes the file: the session ids, the file and directory
                // names, and the start and end set inside its CleanComponent context.
                // _masterStorage.ClearSymbol receives this record, wrapped in an XmlFileStream
                // together with the session id and store id.
                AssemblyTree sessionDataFile = new AssemblyTree();
                sessionDataFile.SessionDbID = dbId;
                sessionDataFile.SessionID = sessionId;
                sessionDataFile.FileName = Path.GetFileName(sourcePath);
                sessionDataFile.RegisterPackage = new DirectoryInfo(Path.GetDirectoryName(sourcePath)).Name;
                using (var cl = sessionDataFile.CleanComponent())
                {
                    cl.RegisterPackage = end;
                    cl.AllocateSolution = start;
                }
                var srclist = new List<AssemblyTree> { sessionDataFile };
                _masterStorage.ClearSymbol(new XmlFileStream { ya = sessionId, xz = dbId, captionInstance = srclist }, true);

                source.HideSymbol(connection => AttachSessionData(connection));
                // An existing period file is merged again only when replaceCurrent is set; a new
                // file is always merged.
                if (fileIsNew || replaceCurrent)
                    source.HideSymbol(connection => MergeSessionData(connection, dbId, replaceCurrent));
                if (replaceCurrent)
                    source.HideSymbol(connection => DetachSessionData(connection));

                // Without processInner, only the first period that gets written is processed,
                // because the loop ends here.
                if (!processInner)
                {
                    break;
                }

                if (processInner)
                {
                    // CopyEvents returns false only when cancellation stopped it, and then the
                    // walk ends.
                    if (!CopyEvents(source, start, end, dbId))
                    {
                        break;
                    }
                }

                // The inner file is the first entry of _masterStorage.ReplaceStub(sessionId) whose
                // ExtractTemplate flag is set. ReplaceStub must not return null here, because
                // Where throws ArgumentNullException on a null source.
                var inner = _masterStorage.ReplaceStub(sessionId).Where(file => file.ExtractTemplate).FirstOrDefault();

                if (inner != null)
                {
                    // Locking DatabaseCache, as RunCleanup and CloseDialog do, keeps cache updates
                    // from the cleanup task and the close loop from interleaving.
                    lock (_masterStorage.DatabaseCache)
                    {
                        _masterStorage.DatabaseCache.BatchBuildServer(sessionId);
                        bool updateDb = true;
                        using (var data = inner.CleanComponent())
                        {
                            // The inner file's start is moved to one millisecond after this
                            // period's end. If ConditionResolver.NavigateCondition then holds for
                            // its start and end, the file goes to CopySolution instead of being
                            // registered again through ClearSymbol.
                            data.AllocateSolution = end.AddMilliseconds(1);
                            if (ConditionResolver.NavigateCondition(data.AllocateSolution, data.RegisterPackage))
                            {
                                updateDb = false;
                                _masterStorage.CopySolution(inner.FileName, dbId);
                            }
                        }
                        if (updateDb)
                        {
                            var innerList = new List<AssemblyTree> { inner };
                            XmlFileStream stream = new XmlFileStream { ya = sessionId, xz = dbId, captionInstance = innerList };
                            _masterStorage.ClearSymbol(stream, true);
                        }
                    }
                }

                switch (_storageManager.Check())
                {
                    case TreeNodeSettings.XmlFileScope.captionInstance:
                        start = start.AddYears(1);
                        end = start.AddYears(1).AddMilliseconds(-1);
                        break;
                    case TreeNodeSettings.XmlFileScope.uriPosition:
                        start = start.AddMonths(1);
                        end = start.AddMonths(1).AddMilliseconds(-1);
                        break;
                    case TreeNodeSettings.XmlFileScope.variableHeader:
                        start = start.AddDays(7);
                        end = start.AddDays(7).AddMilliseconds(-1);
                        break;
                    case TreeNodeSettings.XmlFileScope.childUserData:
                        start = start.AddDays(1);
                        end = start.AddDays(1).AddMilliseconds(-1);
                        break;
                    case TreeNodeSettings.XmlFileScope.firstName:
                        start = start.AddHours(1);
                        end = start.AddHours(1).AddMilliseconds(-1);
                        break;
                    case TreeNodeSettings.XmlFileScope.syncObjectList:
                        start = start.AddMinutes(5);
                        end = start.AddMinutes(5).AddMilliseconds(-1);
                        break;
                }

                // After each period, MethodManager.ResolveStream and RemoveClient run on a legacy
                // store connection, before the next period is examined.
                xm.HideSymbol(cnn =>
                {
                    MethodManager.ResolveStream(cnn);
                    MethodManager.RemoveClient(cnn);
                });
            } while (MemoryScope.NavigateCondition(now, start));

        }

        /// <summary>
        /// Moves the session's data for the range [start, end] from the legacy store into source in
        /// three phases, and returns true unless cancellation stops it or an exception escapes. The
        /// first phase runs seed inserts on source. The second passes batches selected by
        /// StoreSettings into source and then applies them to xm. The third passes batches of ids
        /// from AspectDesigner until none remain or an insert affects no rows. DetachSessionData
        /// then runs on source.
        /// </summary>
        private bool CopyEvents(AssemblyTree source, DateTime start, DateTime end, long sessionDbId)
        {
            source.HideSymbol(condition =>
            {
                using (var trn = condition.BeginTransaction())
                {
                    var eventInsert = source.ToggleStore<PluginManager>(true);
                    ((System.Data.Common.DbParameter)eventInsert.StartTime).Value = Utils.SolutionManagerBitmapScope.ExtractTemplate(start);
                    ((System.Data.Common.DbParameter)eventInsert.EndTime).Value = Utils.SolutionManagerBitmapScope.ExtractTemplate(end);
                    ((System.Data.Common.DbParameter)eventInsert.SessionDbID).Value = sessionDbId;
                    eventInsert.ExtractTemplate();
                    var typeInsert = source.ToggleStore<MenuItemType>(true);
                    ((System.Data.Common.DbParameter)typeInsert.SessionDbID).Value = sessionDbId;
                    int rc = typeInsert.ExtractTemplate();
                    using (SqliteCommand command = condition.CreateCommand())
                    {
                        command.CommandText = StubToken.NavigateCondition(110973);
                        command.ExecuteNonQuery();
                    }
                    (trn)?.Commit();
                }
            });

            bool completed = false;
            int childIdCount = -1;
            int sessionDataIdCount = -1;

            // This loop ends only when the StoreSettings select returns nothing or cancellation is
            // requested, so each pass has to change what that select returns. The xm update at the
            // end of the pass is the only write to xm in the loop.
            while (!_cancellation.IsCancellationRequested)
            {
                var sqlValues = new StringBuilder();
                List<long> events = new List<long>();
                xm.SelectGroup(condition =>
                {
                    var select = xm.ToggleStore<StoreSettings>(true);
                    ((System.Data.Common.DbParameter)select.SessionDbID).Value = sessionDbId;
                    ((System.Data.Common.DbParameter)select.StartTime).Value = Utils.SolutionManagerBitmapScope.ExtractTemplate(start.ToUniversalTime());
                    ((System.Data.Common.DbParameter)select.EndTime).Value = Utils.SolutionManagerBitmapScope.ExtractTemplate(end.ToUniversalTime());
                    using (var rdr = select.CloneFile())
                    {
                        // The first row is appended with one fixed format and later rows with
                        // another, building one text from every row's column 1. The column 0 ids
                        // go to events.
                        bool first = true;
                        while (rdr.Read())
                        {
                            if (first)
                            {
                                first = false;
                                sqlValues.AppendFormat(StubToken.NavigateCondition(24603), rdr.GetValue(1));
                            }
                            else
                            {
                                sqlValues.AppendFormat(StubToken.NavigateCondition(111205), rdr.GetValue(1));
                            }
                            events.Add(rdr.GetInt64(0));
                        }
                    }
                });

                // An empty select leaves both collections empty and ends the loop.
                if (events.Count <= 0 && sqlValues.Length <= 0)
                    break;

                if (sqlValues.Length > 0)
                {
                    source.HideSymbol(condition =>
                    {
                        var consoleInsert = source.ToggleStore<OutlineList>(true);
                        consoleInsert.ToggleStore = sqlValues.ToString();
                        using (var trn = condition.BeginTransaction())
                        {
                            consoleInsert.CleanComponent(trn);
                            childIdCount = consoleInsert.ExtractTemplate();
                            using (var cmd22 = condition.CreateCommand())
                            {
                                cmd22.CommandText = StubToken.NavigateCondition(111214);
                                int rc = cmd22.ExecuteNonQuery();
                            }//using
                            (trn)?.Commit();
                        }
                    });
                }

                if (events.Any())
                {
                    source.HideSymbol(condition =>
                    {
                        using (var trn = condition.BeginTransaction())
                        {
                            var consoleInsert = source.ToggleStore<DirectoryQueue>(true);
                            // Duplicate ids are dropped, and the rest are joined with a fixed
                            // separator into the statement text.
                            consoleInsert.ToggleStore = string.Join(StubToken.NavigateCondition(214), events.Distinct());
                            consoleInsert.CleanComponent(trn);
                            childIdCount = consoleInsert.ExtractTemplate();
                            using (var cmd22 = condition.CreateCommand())
                            {
                                cmd22.CommandText = StubToken.NavigateCondition(111434);
                                int rc = cmd22.ExecuteNonQuery();
                            }//using
                            (trn)?.Commit();
                        }
                    });
                }

                // The same text and id list are applied to xm in one transaction, each only when
                // it is non-empty.
                xm.HideSymbol(condition =>
                {
                    var prInsert = this.xm.ToggleStore<PathSerializer>(true);
                    var inInsert = this.xm.ToggleStore<IconList>(true);
                    prInsert.ToggleStore = sqlValues.ToString();
                    inInsert.ToggleStore = string.Join(StubToken.NavigateCondition(214), events.Distinct());
                    using (var trn = condition.BeginTransaction())
                    {
                        if (events.Any())
                        {
                            inInsert.CleanComponent(trn);
                            var rc = inInsert.ExtractTemplate();
                        }
                        if (sqlValues.Length > 0)
                        {
                            prInsert.CleanComponent(trn);
                            prInsert.ExtractTemplate();
                        }
                        (trn)?.Commit();
                    }
                });
            }

            // completed is set only in this loop: when the AspectDesigner select returns nothing,
            // or when the insert into source affects zero or fewer rows. If the previous phase was
            // cancelled, this loop does not run and the method returns false.
            while (!completed && !_cancellation.IsCancellationRequested)
            {
                List<long> ids = new List<long>();
                xm.SelectGroup(condition =>
                {
                    var select = xm.ToggleStore<AspectDesigner>(true);
                    ((System.Data.Common.DbParameter)select.SessionDbID).Value = sessionDbId;
                    ((System.Data.Common.DbParameter)select.StartTime).Value = Utils.SolutionManagerBitmapScope.ExtractTemplate(start);
                    ((System.Data.Common.DbParameter)select.EndTime).Value = Utils.SolutionManagerBitmapScope.ExtractTemplate(end);
                    using (var rdr = select.CloneFile())
                    {
                        while (rdr.Read())
                        {
                            ids.Add(rdr.GetInt64(0));
                        }
                    }
                });

                if (ids.Any())
                {
                    source.HideSymbol(condition =>
                    {
                        var idInsert = source.ToggleStore<TemplateResolver>(true);
                        idInsert.ToggleStore = string.Join(StubToken.NavigateCondition(214), ids);
                        using (var trn = condition.BeginTransaction())
                        {
                            idInsert.CleanComponent(trn);
                            childIdCount = idInsert.ExtractTemplate();
                            if (childIdCount <= 0)
                            {
                                completed = true;
                            }
                            using (var cmd22 = condition.CreateCommand())
                            {
                                cmd22.CommandText = StubToken.NavigateCondition(111654);
                                int rc = cmd22.ExecuteNonQuery();
                            }//using
                            (trn)?.Commit();
                        }
                    });
                    // The same ids are then applied to xm through BookmarkStream in a separate
                    // transaction, so a failure here leaves the source insert already committed.
                    xm.HideSymbol(condition =>
                    {
                        var idDelete = xm.ToggleStore<BookmarkStream>(true);
                        idDelete.ToggleStore = string.Join(StubToken.NavigateCondition(214), ids);
                        using (var trn = condition.BeginTransaction())
                        {
                            idDelete.CleanComponent(trn);
                            sessionDataIdCount = idDelete.ExtractTemplate();
                            trn.Commit();
                        }
                    });
                }
                else
                {
                    completed = true;
                    break;
                }
            }

            // DetachSessionData runs even after a cancel, but an exception in an earlier phase
            // skips it.
            source.HideSymbol(condition => DetachSessionData(condition));

            return completed;
        }
    }
}
