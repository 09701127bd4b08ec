using Remoting;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SQLitePCL;
using Utils;
using Microsoft.Data.Sqlite;
using Seldevel;
using Seldevel.Common;
using Seldevel.Persistence;
using CollectorMode = Seldevel.Controller.CollectorMode;

namespace CoreLib
{
    /// <summary>
    /// Owns the master session storage, the open session managers and the background worker that
    /// writes queued trace data; Dispose stops the worker and closes every session.
    /// </summary>
    public class NodeEditor : DeploymentManager, IDisposable
    {
        /// <summary>
        /// Closure state for the constructor: routes storage errors back into this editor and runs
        /// the worker loop.
        /// </summary>
        private sealed class ReferenceStream
        {
            public Action<Exception> errorHandler;
            public NodeEditor owner;
            internal void NavigateCondition(Exception captionInstance)
            {
                errorHandler?.Invoke(captionInstance);
            }

            internal void UpdateOutline(AssemblyTree captionInstance, Exception uriPosition)
            {
                owner.QuoteTemplate(captionInstance, uriPosition);
            }

            internal void AllocateSolution(Exception captionInstance)
            {
                owner.QuoteTemplate(owner._masterStorage.Database, captionInstance);
            }

            /// <summary>
            /// Runs the write loop on its own long-running task; cancellation ends the task quietly
            /// instead of faulting it.
            /// </summary>
            internal void RegisterPackage()
            {
                try
                {
                    owner.CopyDatabase();
                }
                catch (OperationCanceledException)
                {
                }
            }
        }
        /// <summary>
        /// Holds the caller's scope function so it can be exposed as a typed scope selector; the
        /// int it returns is cast straight to the scope enum.
        /// </summary>
        private sealed class ToolbarFactory<T0> where T0 : ISQLite3Provider, new()
        {
            public Func<int> scopeSelector;

            internal TreeNodeSettings.XmlFileScope NavigateCondition()
            {
                return (TreeNodeSettings.XmlFileScope)scopeSelector();
            }
        }
        /// <summary>
        /// Update callback for AddOrUpdate: an existing entry for the same session id is replaced
        /// by the new manager.
        /// </summary>
        private sealed class ContextInvoker
        {
            public MethodManager manager;

            internal MethodManager NavigateCondition(string captionInstance, MethodManager uriPosition)
            {
                return manager;
            }
        }
        private sealed class RegistryConverter
        {
            public MethodManager manager;

            internal MethodManager NavigateCondition(string captionInstance, MethodManager uriPosition)
            {
                return manager;
            }
        }
        /// <summary>
        /// Cached delegates are created on first use and reused afterwards, so repeated queries do
        /// not allocate new delegates.
        /// </summary>
        private sealed class DelegateCache
        {
            public static readonly DelegateCache Instance = new DelegateCache();

            public static Func<FileSystemInfo, bool> FileFilter;
            public static Action<string> MoveToCorrupt;
            public static Func<DeploymentProvider, string> SessionSelector;
            public static Func<DeploymentProvider, string> SessionKeySelector;
            public static Func<IGrouping<string, DeploymentProvider>, string> GroupKeySelector;
            internal bool NavigateCondition(FileSystemInfo captionInstance)
            {
                return captionInstance.Name.Contains(TreeNodeSettings.yc);
            }

            internal void UpdateOutline(string captionInstance)
            {
                File.Move(captionInstance, Path.Combine(NodeEditor.DeleteActivity, Path.GetFileName(captionInstance)));
            }

            internal string AllocateSolution(DeploymentProvider captionInstance)
            {
                return captionInstance.SessionID;
            }

            internal string RegisterPackage(DeploymentProvider captionInstance)
            {
                return captionInstance.SessionID;
            }

            internal string ExtractTemplate(IGrouping<string, DeploymentProvider> captionInstance)
            {
                return captionInstance.Key;
            }
        }
        private sealed class CommandHelper
        {
            public AssemblyTree.BitmapStream bitmapStream;
            internal bool NavigateCondition(AssemblyTree captionInstance)
            {
                return DockingPaneContext.NavigateCondition(captionInstance.RegisterTextFile().AllocateSolution, bitmapStream.AllocateSolution);
            }
        }
        /// <summary>
        /// State for importing a foreign session database; sessionDbId stays -1 until the session
        /// row has been written.
        /// </summary>
        private sealed class NetworkOptions
        {
            public string sourcePath;
            public long sessionDbId;
            public QueueSet sessionInfo;
            public string sessionId;
            public SqliteConnection sourceConnection;
            /// <summary>
            /// Runs against the master database. The id read after the first statements is reused
            /// as the key for every optional row below.
            /// </summary>
            internal void NavigateCondition(SqliteConnection captionInstance)
            {
                using (SqliteCommand command = captionInstance.CreateCommand())
                {
                    command.CommandText = ProjectResolver.NavigateCondition(StubToken.NavigateCondition(23236), sourcePath, StubToken.NavigateCondition(23271));
                    command.ExecuteNonQuery();
                    command.CommandText = StubToken.NavigateCondition(121073);
                    command.ExecuteNonQuery();
                    command.Parameters.Clear();
                    sessionDbId = ReferenceLayout.NavigateCondition(captionInstance);
                    command.CommandText = StubToken.NavigateCondition(121144);
                    command.Parameters.AddWithValue(StubToken.NavigateCondition(25646), (int)(byte)sessionInfo.CollectorMode);
                    command.Parameters.AddWithValue(StubToken.NavigateCondition(51791), (int)sessionInfo.PersistenceMode);
                    command.Parameters.AddWithValue(StubToken.NavigateCondition(51444), (int)sessionInfo.DynamicDnsMode);
                    command.Parameters.AddWithValue(StubToken.NavigateCondition(121876), sessionInfo.OriginalTarget);
                    command.Parameters.AddWithValue(StubToken.NavigateCondition(16187), sessionId);
                    command.Parameters.AddWithValue(StubToken.NavigateCondition(51475), sessionDbId);
                    command.ExecuteNonQuery();
                    command.Parameters.Clear();
                    // Optional values are only written when present: empty strings and zero hub
                    // ids produce no row.
                    if (!string.IsNullOrEmpty(sessionInfo.MagnetoID))
                    {
                        command.CommandText = StubToken.NavigateCondition(121913);
                        command.Parameters.AddWithValue(StubToken.NavigateCondition(122032), sessionInfo.MagnetoID);
                        command.Parameters.AddWithValue(StubToken.NavigateCondition(51475), sessionDbId);
                        command.ExecuteNonQuery();
                        command.Parameters.Clear();
                    }
                    if (!string.IsNullOrEmpty(sessionInfo.SentinelID))
                    {
                        command.CommandText = StubToken.NavigateCondition(122053);
                        command.Parameters.AddWithValue(StubToken.NavigateCondition(122176), sessionInfo.SentinelID);
                        command.Parameters.AddWithValue(StubToken.NavigateCondition(51475), sessionDbId);
                        command.ExecuteNonQuery();
                        command.Parameters.Clear();
                    }
                    if (sessionInfo.HubSentinelID != 0L)
                    {
                        command.CommandText = StubToken.NavigateCondition(122199);
                        command.Parameters.AddWithValue(StubToken.NavigateCondition(122335), sessionInfo.HubSentinelID);
                        command.Parameters.AddWithValue(StubToken.NavigateCondition(51475), sessionDbId);
                        command.ExecuteNonQuery();
                        command.Parameters.Clear();
                    }
                    if (sessionInfo.HubSessionID != 0L)
                    {
                        command.CommandText = StubToken.NavigateCondition(122364);
                        command.Parameters.AddWithValue(StubToken.NavigateCondition(122496), sessionInfo.HubSessionID);
                        command.Parameters.AddWithValue(StubToken.NavigateCondition(51475), sessionDbId);
                        command.ExecuteNonQuery();
                        command.Parameters.Clear();
                    }
                    command.CommandText = StubToken.NavigateCondition(24517);
                    command.ExecuteNonQuery();
                }
            }
            /// <summary>
            /// Copies the whole source database into the target connection, then rewrites the
            /// copied rows under the new session id in one transaction.
            /// </summary>
            internal void UpdateOutline(SqliteConnection captionInstance)
            {
                sqlite3_backup backup = SQLitePCL.raw.sqlite3_backup_init(captionInstance.Handle, StubToken.NavigateCondition(142277), sourceConnection.Handle, StubToken.NavigateCondition(142277));
                // A step count of -1 copies all pages in one call; any result other than 101
                // (done) aborts the import before the rows are rewritten.
                if (SQLitePCL.raw.sqlite3_backup_step(backup, -1) != 101)
                {
                    throw new Exception(StubToken.NavigateCondition(148394));
                }
                SQLitePCL.raw.sqlite3_backup_finish(backup);
                using (SqliteTransaction transaction = captionInstance.BeginTransaction())
                {
                    using (SqliteCommand sqliteCommand = captionInstance.CreateCommand())
                    {
                        sqliteCommand.CommandText = string.Format(StubToken.NavigateCondition(148455), sessionDbId, sessionId);
                        sqliteCommand.ExecuteNonQuery();
                        sqliteCommand.CommandText = string.Format(StubToken.NavigateCondition(148552), sessionDbId);
                        sqliteCommand.ExecuteNonQuery();
                        sqliteCommand.CommandText = string.Format(StubToken.NavigateCondition(148653), sessionDbId);
                        sqliteCommand.ExecuteNonQuery();
                        sqliteCommand.CommandText = ProjectResolver.NavigateCondition(StubToken.NavigateCondition(148726), sessionId, StubToken.NavigateCondition(148811));
                        sqliteCommand.ExecuteNonQuery();
                    }
                    transaction?.Commit();
                }
            }
        }
        private sealed class MenuItemQueue
        {
            public AssemblyTree assemblyTree;
        }
        /// <summary>
        /// Applies every queued trace action for one database file inside a single transaction, so
        /// a batch is committed together or not at all.
        /// </summary>
        private sealed class EmulatorHelper
        {
            public List<Action<AssemblyTree>> actions;
            public MenuItemQueue queueItem;
            internal void NavigateCondition(SqliteConnection captionInstance)
            {
                using (SqliteTransaction transaction = captionInstance.BeginTransaction())
                {
                    foreach (Action<AssemblyTree> item in actions)
                    {
                        item(queueItem.assemblyTree);
                    }

                    transaction.Commit();
                }
            }
        }
        private static ConcurrentDictionary<string, MethodManager> sessions = new ConcurrentDictionary<string, MethodManager>();
        private static object syncRoot = new object();
        private static ISQLite3Provider sqliteProvider = DeviceConverter.captionInstance;
        private static object providerLock = new object();
        /// <summary>
        /// Maps SQLite error codes to whether the error is still reported. A listed code never
        /// triggers corrupt-file handling; an unlisted code does, and is not reported.
        /// </summary>
        private static Dictionary<int, bool> sqliteExceptionCodeWhiteList = new Dictionary<int, bool>
        {

            { 5, true },
            { 6, false },
            { 7, true },
            { 13, true },
            { 15, false },
            { 19, false },
            { 20, false },
            { 261, false },
            { 275, false },
            { 283, false },
            { 1299, false }
        };
        public const string captionInstance = "SampleSets";

        public const string uriPosition = "Corrupt";

        public const string variableHeader = "sessions.ppdata";

        public static string childUserData;

        public static Action<Exception> aaf;
        private Action startedCallback;

        private Func<TreeNodeSettings.XmlFileScope> scopeSelector;

        private CancellationTokenSource disposeTokenSource;

        private CancellationTokenSource workerTokenSource;

        private bool disposed;

        private ConcurrentQueue<DeploymentProvider> pendingTraces;

        private ManualResetEventSlim tracesAvailable;

        private DialogDictionary snapshotsRemoved;

        private Action<Exception> errorOccurred;

        private AddinTree sessionPersisted;

        private AddinTree directoryEnabled;

        private ClientCollection legacyStorage;

        private bool manualWalCheckpointsEnabled;

        private TreeNodeSettings masterStorageSettings;

        /// <summary>
        /// Private; instances come from PrintMemory, which sets the provider and culture first.
        /// </summary>
        private NodeEditor(Func<TreeNodeSettings.XmlFileScope> scopeProvider, string dataFolder, bool storageOption, Action<Exception> errorHandler, Action started = null)
        {
            disposeTokenSource = new CancellationTokenSource();
            workerTokenSource = new CancellationTokenSource();
            pendingTraces = new ConcurrentQueue<DeploymentProvider>();
            tracesAvailable = new ManualResetEventSlim();
            ReferenceStream referenceStream = new ReferenceStream();
            referenceStream.errorHandler = errorHandler;
            referenceStream.owner = this;
            scopeSelector = scopeProvider;
            startedCallback = started;
            // Registered before the storage opens, so errors raised while opening already reach
            // the caller's handler.
            NavigateCondition += new Action<Exception>(referenceStream.NavigateCondition);
            try
            {
                _masterStorage = TreeNodeSettings.UnregisterDrive(dataFolder, referenceStream.errorHandler, new Action<AssemblyTree, Exception>(referenceStream.UpdateOutline), storageOption, this, started);
                _masterStorage.Database.UpdateOutline += new Action<Exception>(referenceStream.AllocateSolution);
                LegacyStorage = _masterStorage.LegacyStorage;
            }
            catch (Exception)
            {
                throw;
            }
            // The worker starts only after storage opened; if opening throws, no worker is
            // started.
            Task.Factory.StartNew(new Action(referenceStream.RegisterPackage), TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Folder under the app data folder that receives databases moved aside as corrupt.
        /// </summary>
        public static string DeleteActivity => Path.Combine(StubLoader.ProductInfo.AppDataFolder, StubToken.NavigateCondition(53055));

        /// <summary>
        /// All four events use a compare-exchange loop so concurrent subscribe and unsubscribe
        /// calls never lose a handler.
        /// </summary>
        public event DialogDictionary BatchBuildServer
        {
            add
            {
                DialogDictionary a = snapshotsRemoved;
                DialogDictionary b;
                // Retries until no other thread replaced the field between the read and the
                // exchange.
                do
                {
                    b = a;
                    DialogDictionary c = FormEventArgs.NavigateCondition((DialogDictionary)Delegate.Combine(b, value));
                    a = Interlocked.CompareExchange(ref snapshotsRemoved, c, b);
                }
                while (a != b);
            }
            remove
            {
                DialogDictionary a = snapshotsRemoved;
                DialogDictionary b;
                do
                {
                    b = a;
                    DialogDictionary c = FormEventArgs.NavigateCondition((DialogDictionary)Delegate.Remove(b, value));
                    a = Interlocked.CompareExchange(ref snapshotsRemoved, c, b);
                }
                while (a != b);
            }
        }

        public event Action<Exception> NavigateCondition
        {
            add
            {
                Action<Exception> a = errorOccurred;
                Action<Exception> b;
                do
                {
                    b = a;
                    Action<Exception> c = ConfigQueue.NavigateCondition((Action<Exception>)Delegate.Combine(b, value));
                    a = Interlocked.CompareExchange(ref errorOccurred, c, b);
                }
                while (a != b);
            }
            remove
            {
                Action<Exception> a = errorOccurred;
                Action<Exception> b;
                do
                {
                    b = a;
                    Action<Exception> c = ConfigQueue.NavigateCondition((Action<Exception>)Delegate.Remove(b, value));
                    a = Interlocked.CompareExchange(ref errorOccurred, c, b);
                }
                while (a != b);
            }
        }

        public event AddinTree IncreaseTextFile
        {
            add
            {
                AddinTree a = sessionPersisted;
                AddinTree b;
                do
                {
                    b = a;
                    AddinTree c = AspectTree.NavigateCondition((AddinTree)Delegate.Combine(b, value));
                    a = Interlocked.CompareExchange(ref sessionPersisted, c, b);
                }
                while (a != b);
            }
            remove
            {
                AddinTree a = sessionPersisted;
                AddinTree b;
                do
                {
                    b = a;
                    AddinTree c = AspectTree.NavigateCondition((AddinTree)Delegate.Remove(b, value));
                    a = Interlocked.CompareExchange(ref sessionPersisted, c, b);
                }
                while (a != b);
            }
        }

        public event AddinTree InsertToolbar
        {
            add
            {
                AddinTree a = directoryEnabled;
                AddinTree b;
                do
                {
                    b = a;
                    AddinTree c = AspectTree.NavigateCondition((AddinTree)Delegate.Combine(b, value));
                    a = Interlocked.CompareExchange(ref directoryEnabled, c, b);
                }
                while (a != b);
            }
            remove
            {
                AddinTree a = directoryEnabled;
                AddinTree b;
                do
                {
                    b = a;
                    AddinTree c = AspectTree.NavigateCondition((AddinTree)Delegate.Remove(b, value));
                    a = Interlocked.CompareExchange(ref directoryEnabled, c, b);
                }
                while (a != b);
            }
        }

        public static ConcurrentDictionary<string, MethodManager> QuoteActivator
        {
            get
            {
                return sessions;
            }
            private set
            {
                sessions = value;
            }
        }

        public static ISQLite3Provider HideDatabase
        {
            get
            {
                return sqliteProvider;
            }
            set
            {
                sqliteProvider = value;
            }
        }

        public static Dictionary<int, bool> SqliteExceptionCodeWhiteList
        {
            get
            {
                return sqliteExceptionCodeWhiteList;
            }
            set
            {
                sqliteExceptionCodeWhiteList = value;
            }
        }

        public ClientCollection LegacyStorage
        {
            get
            {
                return legacyStorage;
            }
            private set
            {
                legacyStorage = value;
            }
        }

        public bool ManualWalCheckpointsEnabled
        {
            get
            {
                return manualWalCheckpointsEnabled;
            }
            set
            {
                manualWalCheckpointsEnabled = value;
            }
        }

        public IPersistenceStore MasterStorage
        {
            get
            {
                return _masterStorage;
            }
        }

        private TreeNodeSettings _masterStorage
        {
            get
            {
                return masterStorageSettings;
            }
            set
            {
                masterStorageSettings = value;
            }
        }

        private bool DisposeToolbar
        {
            get
            {
                return _masterStorage.SelectGroup;
            }
        }

        /// <summary>
        /// Creates the editor under the invariant culture so folder names built from dates do not
        /// depend on the user's locale; the previous cultures are restored even on failure.
        /// </summary>
        public static NodeEditor PrintMemory<captionInstance>(Func<int> a, string uriPosition, bool variableHeader = false, Action childUserData = null, Action<Exception> firstName = null) where captionInstance : ISQLite3Provider, new()
        {
            ToolbarFactory<captionInstance> toolbarFactory = new ToolbarFactory<captionInstance>();
            toolbarFactory.scopeSelector = a;
            var uiCulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            // Sets the static data folder used by all path helpers; it must be set before the
            // constructor opens storage.
            NodeEditor.childUserData = uriPosition;
            string legacySessionsPath = Path.Combine(NodeEditor.childUserData, StubToken.NavigateCondition(19100));
            NodeEditor editor = TreeNodeType.captionInstance;
            try
            {
                HideDatabase = new captionInstance();
                try
                {
                    editor = new NodeEditor(new Func<TreeNodeSettings.XmlFileScope>(toolbarFactory.NavigateCondition), uriPosition, variableHeader, firstName, childUserData);
                    return editor;
                }
                catch
                {
                    // If construction fails, any partly built editor is disposed before the
                    // exception is rethrown.
                    editor?.Dispose();
                    throw;
                }
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = uiCulture;
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }
        /// <summary>
        /// Returns an unopened connection. With the flag set it is opened once to run the session
        /// setup steps and closed again.
        /// </summary>
        public static SqliteConnection GenerateStub(string captionInstance, bool uriPosition = false)
        {
            // The provider has to be set before any connection is created.
            raw.SetProvider(sqliteProvider);
            SqliteConnection connection;
            SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder
            {
                DataSource = captionInstance,
                Cache = SqliteCacheMode.Private
            };
            if (PackageLoader.CloneFile)
            {
                connection = new SqliteConnection(builder.ConnectionString);
            }
            else
            {
                connection = new DomainAttribute(builder.ConnectionString);
            }

            if (uriPosition)
            {
                connection.Open();
                MethodManager.AttachConnection(connection);
                MethodManager.IncreaseCommand(connection);
                MethodManager.RemoveClient(connection);
                MethodManager.UncheckDialog(connection);
                connection.Close();
            }

            return connection;
        }
        /// <summary>
        /// Uses the legacy sessions file length when that mode is on and the file exists; otherwise
        /// the size comes from the fallback, which may leave it null.
        /// </summary>
        public static long? IncreaseReference()
        {
            long? result = default(long?);
            if (DriveDesigner.useLegacySessionsFile)
            {
                string legacySessionsFile = Path.Combine(childUserData, StubToken.NavigateCondition(19100));
                if (File.Exists(legacySessionsFile))
                {
                    FileInfo fileInfo = new FileInfo(legacySessionsFile);
                    return fileInfo.Length;
                }
            }

            AspectProvider.NavigateCondition(ref result);
            return result;
        }
        /// <summary>
        /// Creates a new session file in the current period folder and registers its manager. Any
        /// failure returns the fallback value instead of throwing.
        /// </summary>
        public ActionStack AllocateSolution(string captionInstance, string uriPosition, string variableHeader = "", string childUserData = "", long firstName = 0L, long syncObjectList = 0L, CollectorMode currentPath = CollectorMode.Local, bool parentColor = false)
        {
            DateTime utcNow = System.DateTime.UtcNow;
            try
            {
                ContextInvoker contextInvoker = new ContextInvoker();
                string text = ReplaceStub(uriPosition, captionInstance, utcNow);
                string name = new DirectoryInfo(Path.GetDirectoryName(text)).Name;
                string fileName = Path.GetFileName(text);
                AssemblyTree primaryAssembly = _masterStorage.HideDatabase(ShowStore(utcNow), name, fileName, captionInstance, true);
                contextInvoker.manager = new MethodManager(this, errorOccurred, primaryAssembly, _masterStorage)
                {
                    SessionID = captionInstance,
                    OriginalTarget = uriPosition,
                    SentinelID = childUserData,
                    HubSentinelID = firstName,
                    MagnetoID = variableHeader,
                    CollectorMode = currentPath,
                    HubSessionID = syncObjectList
                };
                long cachedSize = _masterStorage.PrintMemory(contextInvoker.manager);
                TreeNodeSettings masterStorage = _masterStorage;
                XmlFileStream xmlFileStream = new XmlFileStream();
                xmlFileStream.ya = captionInstance;
                xmlFileStream.xz = cachedSize;
                xmlFileStream.captionInstance = new List<AssemblyTree>
                {
                    primaryAssembly
                };
                masterStorage.ClearSymbol(xmlFileStream, true);
                // A later create with the same id replaces the earlier manager in the shared map.
                QuoteActivator.AddOrUpdate(captionInstance, contextInvoker.manager, contextInvoker.NavigateCondition);
                return contextInvoker.manager;
            }
            catch (Exception)
            {
                return GroupTree.captionInstance;
            }
        }
        /// <summary>
        /// File name parts: a GUID id is reformatted, and the target name has dots turned into
        /// underscores and is cut to 40 characters.
        /// </summary>
        public string ReplaceStub(string captionInstance, string uriPosition, DateTime variableHeader, bool childUserData = false)
        {
            string text = uriPosition;
            if (Guid.TryParse(uriPosition, out Guid result))
            {
                text = OutlineService.NavigateCondition(result);
            }

            string str = Utils.PluginServiceBitmapScope.UpdateOutline(captionInstance.Replace('.', '_'), '_');
            if (str.Length > 40)
            {
                str = str.Substring(0, 40);
            }

            string uriPosition2;
            // The file lands in the folder for the period containing the given time; the folder is
            // created if missing.
            string str2 = CloseStream(variableHeader, out uriPosition2, true);
            string text2 = string.Format(StubToken.NavigateCondition(53070), str, text, uriPosition2);
            text2 = Utils.PluginServiceBitmapScope.UpdateOutline(text2, '_');
            return Path.Combine(str2, text2);
        }
        public string EnableDirectory(string captionInstance)
        {
            MasterStorage.DeleteSession(captionInstance);
            ClientCollection storage = LegacyStorage;
            storage?.UpdateOutline(captionInstance);

            directoryEnabled?.Invoke(captionInstance);
            return captionInstance;
        }
        public void Dispose()
        {
            ClearSymbol(true);
            GC.SuppressFinalize(this);
        }
        public void Join(bool captionInstance)
        {
            ClientCollection storage = LegacyStorage;
            if (storage == null)
            {
                return;
            }

            storage.RegisterPackage(captionInstance);
        }
        public ISessionSnapshot[] RegisterPackage()
        {
            return MasterStorage.GetAllSnapshots();
        }
        public void UnregisterDrive(out DateTime captionInstance, out DateTime uriPosition, string variableHeader)
        {
            MasterStorage.GetSessionTimeRange(out captionInstance, out uriPosition, variableHeader);
        }
        public ISessionSnapshot[] PrintAddin(string captionInstance)
        {
            return MasterStorage.GetSnapshots(captionInstance);
        }
        public long ExtractTemplate(string captionInstance)
        {
            return MasterStorage.GetSessionSize(captionInstance);
        }
        public string CloseStream(DateTime captionInstance, out string uriPosition, bool variableHeader = true)
        {
            TreeNodeSettings.XmlFileScope xmlFileScope = Check();
            return EnablePage(captionInstance, xmlFileScope, out uriPosition, variableHeader);
        }
        /// <summary>
        /// Builds the period folder path from the year down to the scope's granularity. Coarser
        /// scopes add fewer parts; hour and five-minute scopes add the hour too.
        /// </summary>
        public static string EnablePage(DateTime captionInstance, TreeNodeSettings.XmlFileScope uriPosition, out string variableHeader, bool childUserData = true)
        {
            StringBuilder stringBuilder = new StringBuilder(string.Format(StubToken.NavigateCondition(24603), captionInstance.Year));
            System.Globalization.Calendar calendar = System.Globalization.DateTimeFormatInfo.CurrentInfo.Calendar;
            if (uriPosition == TreeNodeSettings.XmlFileScope.uriPosition)
            {
                stringBuilder.AppendFormat(StubToken.NavigateCondition(53113), captionInstance.ToString(StubToken.NavigateCondition(53122)));
            }
            else if (uriPosition == TreeNodeSettings.XmlFileScope.variableHeader)
            {
                int value = calendar.GetWeekOfYear(captionInstance, System.Globalization.CalendarWeekRule.FirstDay, DayOfWeek.Sunday);
                stringBuilder.AppendFormat(StubToken.NavigateCondition(53127), value);
            }
            else if (uriPosition >= TreeNodeSettings.XmlFileScope.childUserData)
            {
                stringBuilder.AppendFormat(StubToken.NavigateCondition(53138), captionInstance.ToString(StubToken.NavigateCondition(53122)), captionInstance.ToString(StubToken.NavigateCondition(53155)));
            }

            if (uriPosition >= TreeNodeSettings.XmlFileScope.firstName)
            {
                stringBuilder.AppendFormat(StubToken.NavigateCondition(53113), captionInstance.ToString(StubToken.NavigateCondition(3616)));
            }

            // Rounds the minute down to a multiple of five: 37 becomes 35, 40 stays 40.
            if (uriPosition == TreeNodeSettings.XmlFileScope.syncObjectList)
            {
                int num = captionInstance.Minute;
                while (num % 5 > 0)
                {
                    num--;
                    if (num == -1)
                    {
                        num = 59;
                    }
                }

                stringBuilder.AppendFormat(StubToken.NavigateCondition(53160), num);
            }

            variableHeader = stringBuilder.ToString().Trim();
            // variableHeader returns the trimmed period label, while the path uses the untrimmed
            // text.
            string text = Path.Combine(NodeEditor.childUserData, StubToken.NavigateCondition(11825), stringBuilder.ToString());
            if (childUserData && !Directory.Exists(text))
            {
                Directory.CreateDirectory(text);
            }

            return text;
        }
        /// <summary>
        /// Returns the inclusive range of the period containing the time, ending 1 ms before the
        /// next period. A 14:37 time with the five-minute scope gives 14:35:00.000 to 14:39:59.999.
        /// </summary>
        public static DateTimeRange SearchPane(DateTime captionInstance, TreeNodeSettings.XmlFileScope uriPosition)
        {
            DateTime start = System.DateTime.MinValue;
            DateTime end = System.DateTime.MaxValue;
            // An unlisted scope leaves the range at MinValue to MaxValue.
            switch (uriPosition)
            {
                case TreeNodeSettings.XmlFileScope.captionInstance:
                    start = new DateTime(captionInstance.Year, 1, 1);
                    end = start.AddYears(1).AddMilliseconds(-1.0);
                    break;
                case TreeNodeSettings.XmlFileScope.uriPosition:
                    start = new DateTime(captionInstance.Year, captionInstance.Month, 1);
                    end = start.AddMonths(1).AddMilliseconds(-1.0);
                    break;
                case TreeNodeSettings.XmlFileScope.variableHeader:
                    {
                        DateTimeRange weekRange = DateTimeRange.GetWeekRange(captionInstance);
                        start = weekRange.Start;
                        end = weekRange.End;
                        break;
                    }
                case TreeNodeSettings.XmlFileScope.childUserData:
                    start = new DateTime(captionInstance.Year, captionInstance.Month, captionInstance.Day);
                    end = start.AddDays(1.0).AddMilliseconds(-1.0);
                    break;
                case TreeNodeSettings.XmlFileScope.firstName:
                    start = new DateTime(captionInstance.Year, captionInstance.Month, captionInstance.Day, captionInstance.Hour, 0, 0);
                    end = start.AddHours(1.0).AddMilliseconds(-1.0);
                    break;
                case TreeNodeSettings.XmlFileScope.syncObjectList:
                    {
                        int num = captionInstance.Minute;
                        while (num % 5 > 0)
                        {
                            num--;
                            if (num == -1)
                            {
                                num = 59;
                            }
                        }

                        start = new DateTime(captionInstance.Year, captionInstance.Month, captionInstance.Day, captionInstance.Hour, num, 0);
                        end = start.AddMinutes(5.0).AddMilliseconds(-1.0);
                        break;
                    }
            }

            return new DateTimeRange(start, end);
        }
        /// <summary>
        /// Converts the stored timestamp to a DateTime, then uses the current scope.
        /// </summary>
        public DateTimeRange ShowStore(long captionInstance)
        {
            return ShowStore(Utils.SolutionManagerBitmapScope.CloneFile(captionInstance));
        }
        public DateTimeRange ShowStore(DateTime captionInstance)
        {
            return SearchPane(captionInstance, Check());
        }
        /// <summary>
        /// These lookups return null once the editor is disposed and storage is gone.
        /// </summary>
        public QueueSet CleanComponent(string captionInstance)
        {
            TreeNodeSettings masterStorage = _masterStorage;
            if (masterStorage == null)
            {
                return null;
            }

            return masterStorage.LoadSession(captionInstance);
        }
        public ISessionSyncState[] CloneFile(string captionInstance)
        {
            TreeNodeSettings masterStorage = _masterStorage;
            if (masterStorage == null)
            {
                return null;
            }

            return masterStorage.GetSyncStates(captionInstance);
        }
        public string HideSymbol(string captionInstance)
        {
            TreeNodeSettings masterStorage = _masterStorage;
            if (masterStorage == null)
            {
                return null;
            }

            return masterStorage.GetSessionInfo(captionInstance).Item2;
        }
        /// <summary>
        /// Without storage the answer comes from the fallback value; Value throws if that leaves it
        /// null.
        /// </summary>
        public bool RegisterTextFile()
        {
            TreeNodeSettings masterStorage = _masterStorage;
            bool? canReConnectTree = default(bool?);
            if (masterStorage == null)
            {
                NetworkSet.NavigateCondition(ref canReConnectTree);
            }
            else
            {
                canReConnectTree = masterStorage.IsOpen();
            }

            return canReConnectTree.Value;
        }
        /// <summary>
        /// Subscribers hear about removed snapshots before each one is handled by EnableDirectory.
        /// </summary>
        public void CloseDialog(int captionInstance)
        {
            List<string> snapshotIds = _masterStorage.RemoveMemory(captionInstance);
            snapshotsRemoved?.Invoke(snapshotIds);
            using (List<string>.Enumerator enumerator = snapshotIds.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    string current = enumerator.Current;
                    EnableDirectory(current);
                }
            }
        }
        public string[] ToggleStore()
        {
            return MasterStorage.GetSessionIDs();
        }
        /// <summary>
        /// Reopens an existing session by id. An unknown id, or a manager that cannot connect,
        /// returns the fallback value instead of throwing.
        /// </summary>
        public ActionStack UpdateOutline(string captionInstance, bool uriPosition)
        {
            try
            {
                RegistryConverter registryConverter = new RegistryConverter();
                AssemblyTree assemblyTree = _masterStorage.Check(captionInstance);
                var valueTuple = MasterStorage.GetSessionInfo(captionInstance);
                if (assemblyTree == null)
                {
                    return GroupTree.captionInstance;
                }

                TreeNodeSettings masterStorage = _masterStorage;
                XmlFileStream xmlFileStream = new XmlFileStream();
                xmlFileStream.ya = captionInstance;
                xmlFileStream.xz = valueTuple.Item1;
                xmlFileStream.captionInstance = new List<AssemblyTree>
                {
                    assemblyTree
                };
                masterStorage.ClearSymbol(xmlFileStream, false);
                registryConverter.manager = new MethodManager(this, errorOccurred, assemblyTree, _masterStorage);
                // A failed connect is thrown here so the catch below turns it into the fallback
                // result.
                if (!registryConverter.manager.DisconnectRegistry(captionInstance, true))
                {
                    throw new Exception(ProjectResolver.NavigateCondition(StubToken.NavigateCondition(53175), captionInstance, StubToken.NavigateCondition(53192)));
                }

                QuoteActivator.AddOrUpdate(captionInstance, registryConverter.manager, registryConverter.NavigateCondition);
                return registryConverter.manager;
            }
            catch (Exception)
            {
                return GroupTree.captionInstance;
            }
        }
        /// <summary>
        /// Only queues the work and wakes the worker; nothing is written on the calling thread.
        /// </summary>
        public void SelectGroup(SessionActionProvider captionInstance, string uriPosition, long variableHeader)
        {
            pendingTraces.Enqueue(new DeploymentProvider
            {
                PersistTraceAction = captionInstance,
                SessionID = uriPosition,
                TimeStamp = variableHeader
            });
            tracesAvailable.Set();
        }
        internal TreeNodeSettings.XmlFileScope Check()
        {
            return scopeSelector();
        }
        /// <summary>
        /// Runs once. Order matters: the worker is cancelled first, sessions are closed and
        /// removed, then the worker is woken so it can see the cancel, and storage is disposed
        /// last.
        /// </summary>
        protected virtual void ClearSymbol(bool captionInstance)
        {
            if (disposed)
            {
                return;
            }

            if (captionInstance)
            {
                workerTokenSource.Cancel();
                using (IEnumerator<KeyValuePair<string, MethodManager>> enumerator = QuoteActivator.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        enumerator.Current.Value.TestFile();
                    }
                }

                QuoteActivator.Clear();
                disposeTokenSource.Cancel();
                // Without this Set the worker could stay blocked in Wait and never notice the
                // cancel.
                tracesAvailable.Set();
                _masterStorage?.Dispose();
                _masterStorage = PaneTree.captionInstance;
            }

            disposed = true;
        }
        /// <summary>
        /// Handles a storage error by the tree's state. Trees in the first state are only reported;
        /// unlisted SQLite errors lead to a reset or a move aside unless the tree's CloneFile flag
        /// is set.
        /// </summary>
        private void QuoteTemplate(AssemblyTree captionInstance, Exception uriPosition)
        {
            if (captionInstance.AllocateSolution == AssistantResolver.uriPosition)
            {
                errorOccurred?.Invoke(uriPosition);
                return;
            }

            bool flag = false;
            bool flag2 = false;
            SqliteException ex = NetworkCollection.NavigateCondition(uriPosition);
            if (ex != null)
            {
                // flag is true for codes missing from the list; flag2 receives the listed value,
                // so only listed codes marked true are reported below.
                flag = !SqliteExceptionCodeWhiteList.TryGetValue(ex.SqliteErrorCode, out flag2);
                if (captionInstance.CloneFile)
                {
                    flag = false;
                }
            }

            if (captionInstance.AllocateSolution != AssistantResolver.captionInstance)
            {
                if (captionInstance.AllocateSolution == AssistantResolver.variableHeader && flag)
                {
                    TestFile();
                }
            }
            else if (flag)
            {
                ListToolbox(captionInstance);
            }

            if (flag2)
            {
                errorOccurred?.Invoke(uriPosition);
            }
        }
        /// <summary>
        /// Moves the master file into the corrupt folder, deletes its other matching files in the
        /// data folder, then rebuilds the storage there.
        /// </summary>
        private void TestFile()
        {
            FileSystemInfo[] array = new DirectoryInfo(childUserData).GetFileSystemInfos();
            Func<FileSystemInfo, bool> predicate = DelegateCache.FileFilter ?? (DelegateCache.FileFilter = new Func<FileSystemInfo, bool>(DelegateCache.Instance.NavigateCondition));
            List<FileSystemInfo> list = array.Where(predicate).ToList();
            if (!Directory.Exists(DeleteActivity))
            {
                Directory.CreateDirectory(DeleteActivity);
            }

            using (List<FileSystemInfo>.Enumerator enumerator = list.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    FileSystemInfo current = enumerator.Current;
                    if (current.Name.Equals(TreeNodeSettings.yc))
                    {
                        File.Move(Path.Combine(childUserData, TreeNodeSettings.yc), Path.Combine(DeleteActivity, TreeNodeSettings.yc), true);
                        continue;
                    }

                    File.Delete(current.FullName);
                }
            }

            TreeNodeSettings.HideSymbol(childUserData);
        }
        /// <summary>
        /// Moves every file of the failing database into the corrupt folder. If its period is still
        /// current, it switches to the latest older file of the same session, or to a fresh tree.
        /// </summary>
        private void ListToolbox(AssemblyTree captionInstance)
        {
            string fileName = Path.GetFileNameWithoutExtension(captionInstance.FileName);
            string directoryName = Path.GetDirectoryName(captionInstance.PrintAddin);
            if (!Directory.Exists(DeleteActivity))
            {
                Directory.CreateDirectory(DeleteActivity);
            }

            if (Directory.Exists(directoryName))
            {
                string[] files = Directory.GetFiles(directoryName, VectorContext.NavigateCondition(fileName, StubToken.NavigateCondition(53213)));
                if (files.Any())
                {
                    try
                    {
                        Action<string> action = DelegateCache.MoveToCorrupt ?? (DelegateCache.MoveToCorrupt = new Action<string>(DelegateCache.Instance.UpdateOutline));
                        Utils.PaneSettingsBitmapScope.UpdateOutline<string>(files, action);
                    }
                    catch (Exception)
                    {
                        // Any failure while moving is replaced by a single generic exception.
                        throw new Exception(StubToken.NavigateCondition(53218));
                    }
                }
            }

            DateTimeRange dateTimeRange = ShowStore(System.DateTime.UtcNow);
            CommandHelper commandHelper = new CommandHelper();
            commandHelper.bitmapStream = captionInstance.CleanComponent();
            try
            {
                // Only acts when the failing file still belongs to the current period.
                if (MemoryScope.NavigateCondition(commandHelper.bitmapStream.RegisterPackage, dateTimeRange.Start))
                {
                    AssemblyTree primaryAssembly = _masterStorage.CopyDatabase(captionInstance.SessionID, System.DateTime.MinValue, System.DateTime.MaxValue, false).LastOrDefault(commandHelper.NavigateCondition);
                    if (primaryAssembly != null)
                    {
                        captionInstance = _masterStorage.DeleteActivity(captionInstance.SessionID, primaryAssembly.PrintAddin, false, commandHelper.bitmapStream.AllocateSolution, false);
                        return;
                    }

                    captionInstance = new AssemblyTree(captionInstance.FileName, captionInstance.RegisterPackage, true, AssistantResolver.captionInstance);
                }
            }
            finally
            {
                if (commandHelper.bitmapStream != null)
                {
                    ((IDisposable)commandHelper.bitmapStream).Dispose();
                }
            }
        }
        /// <summary>
        /// Imports a foreign session database under a new session id and returns the tree for its
        /// copy. The out range is the source's own time span, set before any adjustment.
        /// </summary>
        public AssemblyTree FindNode(string captionInstance, out string uriPosition, out string variableHeader, out DateTimeRange childUserData)
        {
            NetworkOptions networkOptions = new NetworkOptions();
            networkOptions.sourcePath = captionInstance;
            SqliteConnectionStringBuilder sqliteConnectionStringBuilder = new SqliteConnectionStringBuilder();
            sqliteConnectionStringBuilder.DataSource = networkOptions.sourcePath;
            networkOptions.sourceConnection = new SqliteConnection(sqliteConnectionStringBuilder.ConnectionString);
            networkOptions.sourceConnection.Open();
            networkOptions.sessionId = OutlineService.NavigateCondition(Guid.NewGuid());
            uriPosition = networkOptions.sessionId;
            variableHeader = string.Empty;
            long num = 0L;
            long num2 = 0L;
            networkOptions.sessionInfo = PcitureTable.captionInstance;
            using (SqliteCommand sqliteCommand = networkOptions.sourceConnection.CreateCommand())
            {
                sqliteCommand.CommandText = StubToken.NavigateCondition(53335);
                SqliteDataReader sqliteDataReader = sqliteCommand.ExecuteReader();
                try
                {
                    // When the source has no session row the fallback value is kept.
                    if (sqliteDataReader.Read())
                    {
                        networkOptions.sessionInfo = _masterStorage.ToggleAssembly(sqliteDataReader);
                    }
                }
                finally
                {
                    if (sqliteDataReader != null)
                    {
                        ((IDisposable)sqliteDataReader).Dispose();
                    }
                }

                sqliteCommand.CommandText = StubToken.NavigateCondition(54577);
                using (SqliteDataReader sqliteDataReader2 = sqliteCommand.ExecuteReader())
                {
                    if (sqliteDataReader2.Read())
                    {
                        num = sqliteDataReader2.GetInt64(0);
                        num2 = sqliteDataReader2.GetInt64(1);
                    }
                }
            }

            DateTimeRange dateTimeRange = ShowStore(System.DateTime.UtcNow);
            DateTime dateTime = Utils.SolutionManagerBitmapScope.CloneFile(num);
            DateTime dateTime2 = Utils.SolutionManagerBitmapScope.CloneFile(num2);
            childUserData = new DateTimeRange(dateTime, dateTime2);
            networkOptions.sessionDbId = -1L;
            // If the current period covers the whole source span, the new tree takes the full
            // period bounds.
            if (dateTimeRange.Contains(new DateTimeRange(dateTime, dateTime2)))
            {
                dateTime = dateTimeRange.Start;
                dateTime2 = dateTimeRange.End;
            }

            try
            {
                // Writing the session rows can fail; the error is reported and the import
                // continues with sessionDbId still -1.
                _masterStorage.Database.HideSymbol(networkOptions.NavigateCondition);
            }
            catch (Exception ex)
            {
                errorOccurred?.Invoke(ex);
            }

            variableHeader = networkOptions.sessionInfo.TargetDescription;
            AssemblyTree assemblyTree = new AssemblyTree(Path.GetFileName(networkOptions.sourcePath) ?? "", StubToken.NavigateCondition(11812), false, AssistantResolver.captionInstance)
            {
                SessionID = uriPosition,
                SessionDbID = networkOptions.sessionDbId
            };
            using (AssemblyTree.BitmapStream bitmapStream = assemblyTree.CleanComponent())
            {
                bitmapStream.RegisterPackage = dateTime2;
                bitmapStream.AllocateSolution = dateTime;
            }

            TreeNodeSettings masterStorage = _masterStorage;
            XmlFileStream xmlFileStream = new XmlFileStream();
            xmlFileStream.ya = uriPosition;
            xmlFileStream.xz = networkOptions.sessionDbId;
            xmlFileStream.captionInstance = new List<AssemblyTree>
            {
                assemblyTree
            };
            masterStorage.ClearSymbol(xmlFileStream, true);
            // The page copy runs only after the tree is registered with storage.
            assemblyTree.HideSymbol(networkOptions.UpdateOutline);
            networkOptions.sourceConnection.Close();
            return assemblyTree;
        }
        /// <summary>
        /// Worker loop: waits for queued traces, groups them by session and file, writes each
        /// file's actions in one transaction, then raises events and flushes the managers.
        /// </summary>
        private void CopyDatabase()
        {
            Utils.FunctionSiteBitmapScope.NavigateCondition(StubToken.NavigateCondition(54719));
            startedCallback?.Invoke();
            List<DeploymentProvider> list = new List<DeploymentProvider>();
            AutoResetEvent autoResetEvent = new AutoResetEvent(false);
            while (true)
            {
                try
                {
                    // Reset comes before draining, so a Set from an enqueue during the drain is
                    // kept and wakes the next pass.
                    tracesAvailable.Wait();
                    tracesAvailable.Reset();
                    while (pendingTraces.TryDequeue(out DeploymentProvider result))
                    {
                        list.Add(result);
                    }

                    List<string> list2 = new List<string>();
                    Func<DeploymentProvider, string> keySelector = DelegateCache.SessionSelector ?? (DelegateCache.SessionSelector = new Func<DeploymentProvider, string>(DelegateCache.Instance.AllocateSolution));
                    IEnumerable<IGrouping<string, DeploymentProvider>> enumerable = list.GroupBy(keySelector);
                    MethodManager methodManager = ViewInfo.captionInstance;
                    using (IEnumerator<IGrouping<string, DeploymentProvider>> enumerator = enumerable.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            IGrouping<string, DeploymentProvider> current = enumerator.Current;
                            string sessionID = current.FirstOrDefault().SessionID;
                            // The manager from the previous group is reused when the session id
                            // matches, which saves a lookup.
                            if (methodManager?.SessionID.Equals(sessionID) != true)
                            {
                                QuoteActivator.TryGetValue(sessionID, out methodManager);
                            }

                            // Traces for unknown sessions, or sessions whose flag is set, are
                            // dropped without writing.
                            if (methodManager == null || methodManager.variableHeader)
                            {
                                continue;
                            }

                            Dictionary<AssemblyTree, List<Action<AssemblyTree>>> dictionary = new Dictionary<AssemblyTree, List<Action<AssemblyTree>>>();
                            using (IEnumerator<DeploymentProvider> enumerator2 = current.GetEnumerator())
                            {
                                while (enumerator2.MoveNext())
                                {
                                    DeploymentProvider current2 = enumerator2.Current;
                                    // Each trace goes to the file that covers its timestamp, so
                                    // one batch can write to several files.
                                    AssemblyTree key = methodManager.UncheckQueue(current2.SessionID, current2.TimeStamp);
                                    Action<AssemblyTree> item = current2.PersistTraceAction(current2.SessionID);
                                    if (!dictionary.ContainsKey(key))
                                    {
                                        dictionary.Add(key, new List<Action<AssemblyTree>>
                                        {
                                            item
                                        });
                                    }
                                    else
                                    {
                                        dictionary[key].Add(item);
                                    }

                                    if (current2.NewlyPersisted)
                                    {
                                        list2.Add(current2.SessionID);
                                    }
                                }
                            }

                            using (Dictionary<AssemblyTree, List<Action<AssemblyTree>>>.KeyCollection.Enumerator enumerator3 = dictionary.Keys.GetEnumerator())
                            {
                                while (enumerator3.MoveNext())
                                {
                                    MenuItemQueue menuItemQueue = new MenuItemQueue
                                    {
                                        assemblyTree = enumerator3.Current
                                    };
                                    EmulatorHelper emulatorHelper = new EmulatorHelper();
                                    emulatorHelper.queueItem = menuItemQueue;
                                    emulatorHelper.actions = dictionary[emulatorHelper.queueItem.assemblyTree];
                                    emulatorHelper.queueItem.assemblyTree.HideSymbol(emulatorHelper.NavigateCondition);
                                }
                            }

                            foreach (string item2 in list2)
                            {
                                try
                                {
                                    // A failing subscriber is reported and does not stop the
                                    // remaining notifications.
                                    sessionPersisted(item2);
                                }
                                catch (Exception obj3)
                                {
                                    errorOccurred(obj3);
                                }
                            }

                            Func<DeploymentProvider, string> sessionKeySelector = DelegateCache.SessionKeySelector ?? (DelegateCache.SessionKeySelector = new Func<DeploymentProvider, string>(DelegateCache.Instance.RegisterPackage));
                            Func<IGrouping<string, DeploymentProvider>, string> groupKeySelector = DelegateCache.GroupKeySelector ?? (DelegateCache.GroupKeySelector = new Func<IGrouping<string, DeploymentProvider>, string>(DelegateCache.Instance.ExtractTemplate));
                            using (IEnumerator<string> enumerator4 = list.GroupBy(sessionKeySelector).Select(groupKeySelector).GetEnumerator())
                            {
                                while (enumerator4.MoveNext())
                                {
                                    try
                                    {
                                        methodManager.DisableSymbol();
                                    }
                                    catch (Exception obj2)
                                    {
                                        errorOccurred(obj2);
                                    }
                                }
                            }
                        }
                    }

                    list.Clear();
                    // Cancellation is checked only after a full pass, so traces already drained
                    // are still written.
                    if (workerTokenSource.IsCancellationRequested)
                    {
                        break;
                    }

                    // Short pause so traces arriving close together are written in one batch.
                    autoResetEvent.WaitOne(System.TimeSpan.FromMilliseconds(350.0));
                }
                catch (Exception obj)
                {
                    errorOccurred(obj);
                }
            }
        }
        /// <summary>
        /// Moves a database file into the corrupt folder under a name with the local time. The move
        /// always ends in an exception so the caller is told through the error event.
        /// </summary>
        public void RemoveGroup(string captionInstance)
        {
            try
            {
                if (!Directory.Exists(DeleteActivity))
                {
                    Directory.CreateDirectory(DeleteActivity);
                }

                FileInfo fileInfo = new FileInfo(captionInstance);
                string path = Path.Combine(DeleteActivity, DockingPaneList.NavigateCondition(fileInfo.Name, StubToken.NavigateCondition(54816), System.DateTime.Now.ToString(StubToken.NavigateCondition(54819)), StubToken.NavigateCondition(3678)));
                File.Move(fileInfo.FullName, path);
                throw new Exception(ProjectResolver.NavigateCondition(StubToken.NavigateCondition(54858), fileInfo.Name, StubToken.NavigateCondition(54921)));
            }
            catch (Exception obj)
            {
                errorOccurred?.Invoke(obj);
            }
        }
        /// <summary>
        /// One queued write: the session, its timestamp that picks the target file, and the action
        /// that produces the write.
        /// </summary>
        internal class DeploymentProvider
        {
            private bool newlyPersisted;

            private SessionActionProvider persistTraceAction;

            private string sessionId;

            private long timeStamp;

            public bool NewlyPersisted
            {
                get
                {
                    return newlyPersisted;
                }
                set
                {
                    newlyPersisted = value;
                }
            }

            public SessionActionProvider PersistTraceAction
            {
                get
                {
                    return persistTraceAction;
                }
                set
                {
                    persistTraceAction = value;
                }
            }

            public string SessionID
            {
                get
                {
                    return sessionId;
                }
                set
                {
                    sessionId = value;
                }
            }

            public long TimeStamp
            {
                get
                {
                    return timeStamp;
                }
                set
                {
                    timeStamp = value;
                }
            }
        }
    }
}
