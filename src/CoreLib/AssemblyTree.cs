/*
 * Manages one SQLite database connection, which is either an in-memory shared-cache database or a
 * file under NodeEditor.childUserData, depending on the folder and the AssistantResolver kind.
 * Callers reach the connection through SelectGroup or HideSymbol, or through a BitmapStream scope,
 * and all of these go to RunLocked. RunLocked calls FindNode to open or reopen the connection,
 * runs the delegate under _lock, and on failure reports the error and makes one retry through
 * ClearSymbol or DeleteActivity. ToggleStore hands out MemoryStack objects bound to the connection
 * and caches one per type. A copy made by BatchBuildServer holds no connection and forwards
 * FindNode, ToggleStore, SelectGroup and HideSymbol to its source.
 */
using System;
using System.Data;
using System.IO;
using System.Threading;
using Microsoft.Data.Sqlite;
using Seldevel.Common;

namespace CoreLib
{
    public partial class AssemblyTree
    {
        /// <summary>
        /// Sets only the kind and leaves the file name, folder and connection unset.
        /// </summary>
        [Obsolete]
        public AssemblyTree()
        {
            _type = AssistantResolver.captionInstance;
        }

        /// <summary>
        /// When open is false, no connection is created here, and FindNode later builds a file
        /// connection on first use.
        /// </summary>
        public AssemblyTree(string fileName, string folder, bool open, AssistantResolver kind)
        {
            FileName = fileName;
            RegisterPackage = folder;
            _type = kind;
            if (open)
            {
                // Only the captionInstance kind creates the database. This flag decides whether
                // the in-memory branch opens and prepares the connection at once, and it is passed
                // to GenerateStub on the file branch.
                bool createFile = (this._type == AssistantResolver.captionInstance);

                // This same folder check backs CloneFile. A tree that takes this branch cannot be
                // reconnected by FindNode after release, because it has no file to reopen.
                if (ConditionDictionary.NavigateCondition(folder, StubToken.NavigateCondition(11812)))
                {
                    SqliteConnectionStringBuilder connStringBuilder = new SqliteConnectionStringBuilder();
                    connStringBuilder.DataSource = VectorContext.NavigateCondition(StubToken.NavigateCondition(12030), this.FileName);
                    // An in-memory SQLite database lasts only while a connection to it is open.
                    // Shared cache lets other connections with the same data source reach the same
                    // database.
                    connStringBuilder.Mode = SqliteOpenMode.Memory;
                    connStringBuilder.Cache = SqliteCacheMode.Shared;
                    this._connection = new SqliteConnection(connStringBuilder.ConnectionString);
                    // The creating kind opens the connection and runs the four MethodManager steps
                    // on it in this order. Other kinds leave the in-memory connection closed until
                    // the FindNode call below opens it.
                    if (createFile)
                    {
                        this._connection.Open();
                        CoreLib.MethodManager.AttachConnection(this._connection);
                        CoreLib.MethodManager.IncreaseCommand(this._connection);
                        CoreLib.MethodManager.RemoveClient(this._connection);
                        CoreLib.MethodManager.UncheckDialog(this._connection);
                    }
                }
                else
                {
                    this._connection = CoreLib.NodeEditor.GenerateStub(this.PrintAddin, createFile);
                }

                // Opens the connection if it is still closed and stamps the last use time.
                this.FindNode(DateTime.UtcNow);
            }
        }


        /// <summary>
        /// Makes a pooled copy that shares the source's kind, file name and folder but owns no
        /// connection. Its _pool reference sends connection work to the source.
        /// </summary>
        private AssemblyTree(AssemblyTree source)
        {
            this._pool = source;
            this._type = source._type;
            this.FileName = source.FileName;
            this.RegisterPackage = source.RegisterPackage;
        }


        private string _registerPackage;
        public AssistantResolver AllocateSolution => _type;
        public string RegisterPackage
        {
            get => this._registerPackage;
            set
            {
                // The stored folder changes only when DeploymentToken's check on the old and new
                // values passes; otherwise the assignment is silently ignored.
                if (DeploymentToken.NavigateCondition(this._registerPackage, value))
                    this._registerPackage = value;
            }
        }

        public string FileName { get => this._fileName; set => this._fileName = value; }
        /// <summary>
        /// True only for the uriPosition kind.
        /// </summary>
        public bool ExtractTemplate => this._type == AssistantResolver.uriPosition;
        public bool CloneFile => ConditionDictionary.NavigateCondition(this.RegisterPackage, StubToken.NavigateCondition(11812));
        public event Action NavigateCondition;

        /// <summary>
        /// Subscribers change how failures are handled. When this event has handlers, Join reports
        /// errors to them and returns. When it has none, Join throws the error to the caller.
        /// </summary>
        public event Action<Exception> UpdateOutline;

        private DateTime _lastUseTime = DateTime.Now;
        private DateTime LastUseTime { get => this._lastUseTime; set => this._lastUseTime = value; }


        /// <summary>
        /// For a non-default kind, the path is childUserData joined with the file name. For the
        /// default kind, a fixed segment and the folder are placed between them.
        /// </summary>
        public string PrintAddin
        {
            get
            {
                if (this._type != default(AssistantResolver))
                    return Path.Combine(NodeEditor.childUserData, this.FileName);
                else
                    return Path.Combine(NodeEditor.childUserData, StubToken.NavigateCondition(11825), this.RegisterPackage, this.FileName);
            }
        }

        public long SessionDbID { get => this._sessionDbId; set => this._sessionDbId = value; }

        public string SessionID { get => this._sessionId; set => this._sessionId = value; }

        /// <summary>
        /// This method and CleanComponent both open an exclusive scope. Each holds a lock handle
        /// until the returned stream is disposed, so callers must dispose it.
        /// </summary>
        public BitmapStream RegisterTextFile()
        {
            return new BitmapStream(this, true);
        }

        public BitmapStream CleanComponent()
        {
            return new BitmapStream(this, true);
        }

        private DateTime StartTime { get => this._startTime; set => this._startTime = value; }
        private DateTime EndTime { get => this._endTime; set => this._endTime = value; }
        /// <summary>
        /// Builds a new range on each read from the start and end times, which a BitmapStream can
        /// set.
        /// </summary>
        public DateTimeRange CloseDialog => new DateTimeRange(this.StartTime, this.EndTime);


        private SqliteConnection _connectionValue;
        private SqliteConnection _connection { get => this._connectionValue; set => this._connectionValue = value; }

        private bool IncreaseTextFile { get => (this._type == AssistantResolver.variableHeader || this._type == AssistantResolver.captionInstance); }

        private StateChangeEventHandler _stateChangeHandler;
        /// <summary>
        /// Keeps the last handler attached by UnregisterDrive so it can be detached before the next
        /// one is added.
        /// </summary>
        private StateChangeEventHandler _StateChangeEventHandler { get => this._stateChangeHandler; set => this._stateChangeHandler = value; }
        /// <summary>
        /// Does nothing on a pooled copy. Otherwise it drops every cached MemoryStack, because they
        /// are bound to the old connection. The connection is then closed and disposed, or handed
        /// to the captionInstance delegate if that is set and dispose is false. Either way, the
        /// field is replaced afterwards.
        /// </summary>
        private void InsertToolbar(bool dispose = false)
        {
            if (this._pool == null)
            {
                this._memoryStacks.Clear();
                if (dispose || this.captionInstance == null)
                {
                    this._connection?.Close();
                    this._connection?.Dispose();
                }
                else
                {
                    this.captionInstance(this._connection);
                }
                this._connection = BuilderQueue.captionInstance;
            }
        }

        /// <summary>
        /// Recursion is allowed because a thread inside a BitmapStream scope, which already holds a
        /// handle on this lock, calls SelectGroup or HideSymbol, and those take a handle again in
        /// RunLocked.
        /// </summary>
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        /// <summary>
        /// Collects the failures from retries. Once three are recorded, ClearSymbol and
        /// DeleteActivity throw without running the delegate again.
        /// </summary>
        private System.Collections.Generic.List<Exception> _errors = new System.Collections.Generic.List<Exception>();
        /// <summary>
        /// Set once a DiskService is caught. After that, RunLocked no longer reports or retries
        /// failures: the action path just returns, and the func path returns default.
        /// </summary>
        private bool _combined;
        /// <summary>
        /// Guards opening and reopening of the connection in FindNode, separately from _lock.
        /// </summary>
        private object _syncRoot = new object();


        /// <summary>
        /// When set, InsertToolbar hands the connection to this delegate instead of closing it.
        /// </summary>
        internal ControlStack captionInstance;
        internal delegate void ControlStack(SqliteConnection connection);

        private AssemblyTree _pool;

        /// <summary>
        /// Keyed by the type's full name, so each MemoryStack type has at most one cached instance
        /// per tree.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, MemoryStack> _memoryStacks = new System.Collections.Generic.Dictionary<string, MemoryStack>();
        private AssistantResolver _typeValue;
        private AssistantResolver _type { get => this._typeValue; set => this._typeValue = value; }


        /// <summary>
        /// Uses only the argument, never this instance, and returns a new pooled copy of source.
        /// </summary>
        public AssemblyTree BatchBuildServer(AssemblyTree source)
        {
            return new AssemblyTree(source);
        }


        /// <summary>
        /// Throws when FindNode cannot provide a connection. The message tells a missing file apart
        /// from a file that exists but could not be opened.
        /// </summary>
        public T ToggleStore<T>(bool useCache = true) where T : MemoryStack
        {
            if (this._pool != null) return this._pool.ToggleStore<T>(useCache);

            if (!this.FindNode(DateTime.UtcNow))
            {
                if (!File.Exists(this.PrintAddin))
                {
                    object[] o = new object[] { StubToken.NavigateCondition(11846), typeof(T), StubToken.NavigateCondition(11931), this.PrintAddin };
                    throw new Exception(string.Concat(o));
                }
                else
                {
                    object[] o = new object[] { StubToken.NavigateCondition(11846), typeof(T), StubToken.NavigateCondition(11972), this.PrintAddin };
                    throw new Exception(string.Concat(o));
                }
            }
            
            this.LastUseTime = DateTime.UtcNow;
            MemoryStack memObj;
            // With useCache false, a fresh store is built on every call and never stored. With
            // useCache true, the first call builds and caches one, and later calls reuse it.
            if (!useCache || !this._memoryStacks.TryGetValue(typeof(T).ToString(), out memObj))
            {
                memObj = (MemoryStack)Activator.CreateInstance<T>();
                // The flag passed is true for the variableHeader and uriPosition kinds.
                memObj.RegisterPackage(this._connection, this.AllocateSolution == AssistantResolver.variableHeader || this.AllocateSolution == AssistantResolver.uriPosition);
                if (useCache)
                    this._memoryStacks[typeof(T).ToString()] = memObj;
            }
            else if (PartitionTable.NavigateCondition(this._connection) != null)
            {
                // A cached store is refreshed from ViewTree's data for this connection only when
                // PartitionTable finds something for it.
                memObj.CleanComponent(ViewTree.NavigateCondition(this._connection).NavigateCondition());
            }
            return (T)memObj;
        }


        private string _fileName;


        /// <summary>
        /// Follows the same path as HideSymbol: forward to the source when pooled, otherwise run
        /// through RunLocked.
        /// </summary>
        public void SelectGroup(Action<SqliteConnection> action)
        {
            if (this._pool != null)
            {
                this._pool.SelectGroup(action);
                return;
            }
            this.RunLocked(action);
        }


        private string _sessionId;
        private DateTime _startTime;
        private DateTime _endTime;


        public T SelectGroup<T>(Func<SqliteConnection, T> func)
        {
            if (this._pool != null) return this._pool.SelectGroup<T>(func);
            return this.RunLocked<T>(func);
        }


        private long _sessionDbId;


        public void HideSymbol(Action<SqliteConnection> action)
        {
            if (this._pool != null)
            {
                this._pool.HideSymbol(action);
                return;
            }
            this.RunLocked(action);
        }


        public T HideSymbol<T>(Func<SqliteConnection, T> func)
        {
            if (this._pool != null) return this._pool.HideSymbol<T>(func);
            return this.RunLocked<T>(func);
        }


        /// <summary>
        /// The delegate runs only if FindNode succeeds; otherwise the call returns and nothing
        /// runs.
        /// </summary>
        private void RunLocked(Action<SqliteConnection> action)
        {
            Exception error = AssemblyType.captionInstance;
            if (!this.FindNode(DateTime.UtcNow)) return;

            // The handle is released before any failure handling, so the retry below takes a new
            // one.
            using (IconCollection.AllocateSolution(this._lock))
            {
                try
                {
                    action(this._connection);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            }

            if (error != null)
            {
                // If Join throws because there are no subscribers, or ClearSymbol throws an
                // AggregateException, the exception leaves this method and reaches the caller.
                // Only DiskService is caught here.
                using (IconCollection.AllocateSolution(this._lock))
                {
                    if (!this._combined)
                    {
                        try
                        {
                            this.Join(error);
                            this.ClearSymbol(action, 3);
                        }
                        catch (DiskService)
                        {
                            // Marks the tree so that later failures skip reporting and retrying.
                            this._combined = true;
                            this.Join(error);
                        }
                    }
                }
            }
            else
            {
                this._errors.Clear();
            }
        }


        private T RunLocked<T>(Func<SqliteConnection, T> func)
        {
            Exception error = AssemblyType.captionInstance;
            if (!this.FindNode(DateTime.UtcNow)) return default(T);

            using (IconCollection.AllocateSolution(this._lock))
            {
                try
                {
                    // Returning from inside the using block releases the lock handle before the
                    // value reaches the caller.
                    return func(this._connection);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            }

            if (error != null)
            {
                using (IconCollection.AllocateSolution(this._lock))
                {
                    if (!this._combined)
                    {
                        try
                        {
                            this.Join(error);
                            // The result of the single retry becomes this call's result.
                            return this.DeleteActivity<T>(func, 3);
                        }
                        catch (DiskService)
                        {
                            this._combined = true;
                            this.Join(error);
                        }
                    }
                }
            }
            else
            {
                this._errors.Clear();
            }
            return default(T);
        }


        /// <summary>
        /// The error is either given to UpdateOutline subscribers or thrown from here.
        /// </summary>
        private void Join(Exception error)
        {
            if (this.UpdateOutline != null)
            {
                this.UpdateOutline(error);
                return;
            }
            throw error;
        }


        /// <summary>
        /// Makes at most one retry. The original failure is not added to _errors, only the retry's
        /// failure is. For example, with _errors empty, a failing retry is reported, recorded so
        /// the count becomes 1, and then an AggregateException holding that one error is thrown.
        /// </summary>
        private void ClearSymbol(Action<SqliteConnection> action, int maxAttempts = 3)
        {
            bool succeeded = false;
            while (!succeeded && this._errors.Count < maxAttempts)
            {
                try
                {
                    action(this._connection);
                    succeeded = true;
                }
                catch (Exception ex)
                {
                    this.Join(ex);
                    // The same exception object seen twice means the delegate keeps rethrowing a
                    // stored error, so it fails at once with everything collected.
                    if (this._errors.Contains(ex))
                        throw new AggregateException(this._errors);
                    this._errors.Add(ex);
                    break;
                }
            }
            if (!succeeded)
                throw new AggregateException(this._errors);
        }


        /// <summary>
        /// Works like ClearSymbol but returns the retry's value. If _errors already holds
        /// maxAttempts entries, it throws at once without calling func.
        /// </summary>
        private T DeleteActivity<T>(Func<SqliteConnection, T> func, int maxAttempts = 3)
        {
            while (this._errors.Count < maxAttempts)
            {
                try
                {
                    return func(this._connection);
                }
                catch (Exception ex)
                {
                    this.Join(ex);
                    if (this._errors.Contains(ex))
                        throw new AggregateException(this._errors);
                    this._errors.Add(ex);
                    break;
                }
            }
            throw new AggregateException(this._errors);
        }


        /// <summary>
        /// Makes sure the tree has an open connection and stamps the use time. A released
        /// file-backed tree gets a new connection to its file; a released in-memory tree and a
        /// file-backed tree whose file is gone report false, as does a connection that fails to
        /// open (the error goes to UpdateOutline subscribers).
        /// </summary>
        public bool FindNode(DateTime now)
        {
            if (this._pool != null) return this._pool.FindNode(now);

            lock (this._syncRoot)
            {
                if (this._connection == null)
                {
                    if (this.CloneFile || !File.Exists(this.PrintAddin)) return false;
                    this._connection = NodeEditor.GenerateStub(this.PrintAddin);
                }
                if (this._connection.State != ConnectionState.Open)
                {
                    try
                    {
                        this._connection.Open();
                    }
                    catch (Exception ex)
                    {
                        this.UpdateOutline?.Invoke(ex);
                        return false;
                    }
                }
                this.LastUseTime = now;
                return true;
            }
        }


        /// <summary>
        /// True while this tree owns an open connection; pooled copies own none.
        /// </summary>
        public bool EnableDirectory()
        {
            return this._pool == null && this._connection != null && this._connection.State == ConnectionState.Open;
        }


        /// <summary>
        /// Detaches any handler set by an earlier call before attaching the new one, so at most one
        /// handler from this method is on the connection. The connection used is whatever the field
        /// holds after FindNode.
        /// </summary>
        public void UnregisterDrive(StateChangeEventHandler handler)
        {
            bool ready = this.FindNode(DateTime.UtcNow);
            if (this._StateChangeEventHandler != null) this._connection.StateChange -= this._StateChangeEventHandler;
            this._connection.StateChange += handler;
            this._StateChangeEventHandler = handler;
        }


        /// <summary>
        /// Formats the file path, start and end times and session database id with a fixed format
        /// string.
        /// </summary>
        public override string ToString() { return string.Format(StubToken.NavigateCondition(11993), this.PrintAddin, this.StartTime, this.EndTime, this.SessionDbID); }


        /// <summary>
        /// This must be used in a using() scope.
        /// </summary>
        public class BitmapStream : IDisposable
        {
            /// <summary>
            /// Both branches take a handle on the owner's lock. The handle is held until Dispose.
            /// </summary>
            internal BitmapStream(AssemblyTree owner, bool exclusive)
            {
                this._owner = owner;
                if (exclusive)
                {
                    this._lockHandle = IconCollection.AllocateSolution(this._owner._lock);
                    return;
                }
                this._lockHandle = IconCollection.AllocateSolution(this._owner._lock);
            }
            private AssemblyTree _owner;


            /// <summary>
            /// These properties read and write the owner's private last use, start and end times.
            /// </summary>
            public DateTime UpdateOutline { get => _owner.LastUseTime; set => _owner.LastUseTime = value; }
            public DateTime AllocateSolution { get => _owner.StartTime; set => _owner.StartTime = value; }
            public DateTime RegisterPackage { get => _owner.EndTime; set => _owner.EndTime = value; }
            public DateTimeRange ExtractTemplate => _owner.CloseDialog;

            /// <summary>
            /// Releases the owner's connection while the scope is still open. A later call
            /// reconnects through FindNode if the tree is file-backed.
            /// </summary>
            public void CloneFile(bool dispose = false) => this._owner.InsertToolbar(dispose);

            /// <summary>
            /// Each call takes the owner's lock again inside RunLocked. This relies on the lock's
            /// recursion support while this scope holds its handle.
            /// </summary>
            public void PrintAddin(Action<SqliteConnection> action) => this._owner.SelectGroup(action);
            public T PrintAddin<T>(Func<SqliteConnection, T> func) => this._owner.SelectGroup<T>(func);
            public void RegisterTextFile(Action<SqliteConnection> action) => this._owner.HideSymbol(action);
            public T RegisterTextFile<T>(Func<SqliteConnection, T> func) => this._owner.HideSymbol<T>(func);

            public T CleanComponent<T>(bool useCache = true) where T : MemoryStack => this._owner.ToggleStore<T>(useCache);
            IDisposable _lockHandle;
            bool _disposed = false;
            /// <summary>
            /// Runs the release only once. A second Dispose call finds _disposed set and does
            /// nothing.
            /// </summary>
            protected virtual void NavigateCondition(bool disposing)
            {
                if (!this._disposed)
                {
                    if (disposing)
                    {
                        _lockHandle?.Dispose();
                        this._lockHandle = DomainManager.captionInstance;
                        this._owner = FunctionSettings.captionInstance;
                    }
                    _disposed = true;
                }
            }
            public void Dispose() => this.NavigateCondition(true);

        }

    }

    /// <summary>
    /// Carries a list of errors. Catching it in RunLocked stops further retries for that tree.
    /// </summary>
    public class DiskService : Exception
    {
        private readonly System.Collections.Generic.List<Exception> captionInstance;
        public DiskService(System.Collections.Generic.List<Exception> errors) { this.captionInstance = errors; }
    }

    /// <summary>
    /// A list of trees that also has two named tree fields besides its items.
    /// </summary>
    public class PaneDictionary : System.Collections.Generic.List<AssemblyTree>
    {
        public AssemblyTree captionInstance;
        public AssemblyTree uriPosition;
    }
}
