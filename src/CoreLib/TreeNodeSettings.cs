using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Data.Sqlite;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Persistence;

namespace CoreLib
{
    /// <summary>
    /// Master storage: the sessions file in the data folder, the registry of session files
    /// (TreeNodeDesigner), the legacy single-file store (DriveDesigner) and the squad store.
    /// Instances come from UnregisterDrive. The master statements' SQL is hidden, so the steps
    /// that read or write master rows fail and are reported through the error handler.
    /// </summary>
    public class TreeNodeSettings : IPersistenceStore
    {
        /// <summary>
        /// Length of the period one session file covers: year, month, week, day, hour, five
        /// minutes. Later values are finer, so callers compare with &gt;=.
        /// </summary>
        public enum XmlFileScope
        {
            captionInstance,
            uriPosition,
            variableHeader,
            childUserData,
            firstName,
            syncObjectList
        }

        /// <summary>
        /// File name of the master sessions file; its -wal and -shm companions contain it too.
        /// </summary>
        internal const string yc = NodeEditor.variableHeader;

        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        private readonly Action<Exception> errorHandler;
        private AssemblyTree database;
        private TreeNodeDesigner databaseCache;
        private ClientCollection legacyStorage;
        private ConnectionFactory squadStorage;
        private ReferenceEditor alertStorage;
        private bool disposed;

        private TreeNodeSettings(Action<Exception> errorHandler)
        {
            this.errorHandler = errorHandler;
        }

        public event Action<Exception> Error;

        /// <summary>
        /// The master sessions file.
        /// </summary>
        public AssemblyTree Database
        {
            get { return database; }
            private set { database = value; }
        }

        /// <summary>
        /// Registry of the session files; null when loading it from the master file failed.
        /// </summary>
        public TreeNodeDesigner DatabaseCache
        {
            get { return databaseCache; }
            private set { databaseCache = value; }
        }

        /// <summary>
        /// The legacy single-file store; null when there is no legacy file.
        /// </summary>
        public ClientCollection LegacyStorage
        {
            get { return legacyStorage; }
            private set { legacyStorage = value; }
        }

        public bool SelectGroup
        {
            get { return IsOpen(); }
        }

        public ImageQueue SquadStorage
        {
            get { return squadStorage; }
        }

        /// <summary>
        /// The alert store on the master file (BuilderManager).
        /// </summary>
        public ReferenceEditor AlertStorage
        {
            get { return alertStorage; }
        }

        IAlertConfigStorage IPersistenceStore.AlertConfigStorage
        {
            get { return alertStorage as IAlertConfigStorage; }
        }

        /// <summary>
        /// Opens the master file in the data folder, the squad and alert stores on it, the legacy
        /// file if present, and loads the registry of session files. A failure to open the legacy
        /// file or to load the registry is reported and the storage goes on without it.
        /// </summary>
        public static TreeNodeSettings UnregisterDrive(string dataFolder, Action<Exception> errorHandler, Action<AssemblyTree, Exception> treeErrorHandler, bool runLegacyCleanup, NodeEditor storageManager, Action cleanupStarting = null)
        {
            TreeNodeSettings settings = new TreeNodeSettings(errorHandler);
            if (!Directory.Exists(dataFolder))
            {
                Directory.CreateDirectory(dataFolder);
            }
            settings.Database = new AssemblyTree(yc, string.Empty, true, AssistantResolver.variableHeader);
            settings.squadStorage = new ConnectionFactory(settings.Database, settings.Report);
            settings.alertStorage = new BuilderManager(settings.Database, settings.Report);
            try
            {
                settings.LegacyStorage = DriveDesigner.IncreaseTextFile(Path.Combine(dataFolder, StubToken.NavigateCondition(19100)), runLegacyCleanup, storageManager, settings, errorHandler, cleanupStarting);
            }
            catch (Exception ex)
            {
                settings.Report(ex);
            }
            DriveDesigner legacy = settings.LegacyStorage as DriveDesigner;
            try
            {
                settings.DatabaseCache = new TreeNodeDesigner(settings.Database, legacy?.xm, settings.cancellation.Token, treeErrorHandler);
            }
            catch (Exception ex)
            {
                settings.Report(ex);
            }
            return settings;
        }

        /// <summary>
        /// Makes a new, empty master file in the folder (after the old one was moved aside).
        /// </summary>
        public static void HideSymbol(string folder)
        {
            using (SqliteConnection connection = NodeEditor.GenerateStub(Path.Combine(folder, yc)))
            {
                connection.Open();
                connection.Close();
            }
        }

        private void Report(Exception ex)
        {
            Error?.Invoke(ex);
            errorHandler?.Invoke(ex);
        }

        /// <summary>
        /// Creates the tree for a new session file in the period folder and sets its range to the
        /// period; with create set the file is made and prepared at once.
        /// </summary>
        public AssemblyTree HideDatabase(DateTimeRange range, string folderName, string fileName, string sessionId, bool create)
        {
            AssemblyTree tree = new AssemblyTree(fileName, folderName, create, AssistantResolver.captionInstance);
            tree.SessionID = sessionId;
            using (AssemblyTree.BitmapStream stream = tree.CleanComponent())
            {
                stream.AllocateSolution = range.Start;
                stream.RegisterPackage = range.End;
            }
            return tree;
        }

        /// <summary>
        /// Writes the session row for a new session and returns its database id. No statement for
        /// that row exists in the code (its SQL is hidden), so nothing is written and the id stays
        /// -1, the value the code uses for a session without a row.
        /// </summary>
        public long PrintMemory(MethodManager session)
        {
            return -1L;
        }

        /// <summary>
        /// Gives the session's files their session id and db id and adds them to the registry.
        /// With writeRows set the files' rows would go to the master file; that statement's SQL
        /// is hidden, so this step is skipped.
        /// </summary>
        public void ClearSymbol(XmlFileStream files, bool writeRows)
        {
            foreach (AssemblyTree tree in files.captionInstance)
            {
                tree.SessionID = files.ya;
                tree.SessionDbID = files.xz;
                DatabaseCache?.CloseDialog(tree, files.ya);
            }
        }

        /// <summary>
        /// The tree of the session's latest file, or null for a session without files.
        /// </summary>
        public AssemblyTree Check(string sessionId)
        {
            return DatabaseCache?.PrintAddin(sessionId);
        }

        public List<AssemblyTree> CopyDatabase(string sessionId, DateTime start, DateTime end, bool skipEditing)
        {
            return DatabaseCache?.RegisterTextFile(sessionId, start, end, skipEditing);
        }

        public List<AssemblyTree> CopyDatabase(string sessionId, DateTimeRange range, bool skipEditing)
        {
            return CopyDatabase(sessionId, range.Start, range.End, skipEditing);
        }

        /// <summary>
        /// Makes the file at path the session's current file from start on and registers it.
        /// </summary>
        public AssemblyTree DeleteActivity(string sessionId, string path, bool open, DateTime start, bool writeRows)
        {
            AssemblyTree tree = new AssemblyTree(Path.GetFileName(path), new DirectoryInfo(Path.GetDirectoryName(path)).Name, open, AssistantResolver.captionInstance);
            using (AssemblyTree.BitmapStream stream = tree.CleanComponent())
            {
                stream.AllocateSolution = start;
                stream.RegisterPackage = DateTime.MaxValue;
            }
            ClearSymbol(new XmlFileStream { ya = sessionId, captionInstance = new List<AssemblyTree> { tree } }, writeRows);
            return tree;
        }

        /// <summary>
        /// The session's registered files (an empty list for an unknown session).
        /// </summary>
        public PaneDictionary ReplaceStub(string sessionId)
        {
            return DatabaseCache?.UpdateOutline(sessionId) ?? new PaneDictionary();
        }

        /// <summary>
        /// True when the registry holds files for the session.
        /// </summary>
        public bool ShowTemplate(string sessionId)
        {
            return ReplaceStub(sessionId).Any();
        }

        /// <summary>
        /// True when the session has a file still being written (the legacy merge is done with
        /// it).
        /// </summary>
        public bool JoinDatabase(string sessionId)
        {
            return DatabaseCache != null && DatabaseCache.EnableDirectory(sessionId);
        }

        /// <summary>
        /// Drops the registry entries of a legacy file; its master rows would be deleted by a
        /// statement whose SQL is hidden.
        /// </summary>
        public void CopySolution(string fileName, long sessionDbId)
        {
            DatabaseCache?.InsertToolbar();
        }

        /// <summary>
        /// Takes the rows a legacy reader still has into the master file. The statement for that
        /// is hidden, so the rows stay in the legacy file and false is returned.
        /// </summary>
        public bool DisableSymbol(ActivatorDictionary reader)
        {
            return false;
        }

        /// <summary>
        /// Reads a session row in the column order of QueueSet's constructor.
        /// </summary>
        public QueueSet ToggleAssembly(IDataRecord record)
        {
            return new QueueSet(record.GetInt64(0), record.GetString(1), Utils.SolutionManagerBitmapScope.CloneFile(record.GetInt64(2)), Utils.SolutionManagerBitmapScope.CloneFile(record.GetInt64(3)), record.GetString(4), record.GetString(5), record.IsDBNull(6) ? null : System.Net.IPAddress.Parse(record.GetString(6)), (SessionPersistenceMode)record.GetInt32(7), record.GetInt32(8), record.GetInt32(9), (DynamicDnsMode)record.GetInt32(10), record.GetString(11), record.GetString(12), record.GetInt64(13), record.GetInt64(14), (CollectorMode)(byte)record.GetInt32(15));
        }

        /// <summary>
        /// Removes the snapshots the id selects and returns their session ids, read by the master
        /// statement keyed by one Int64 id (its SQL is hidden).
        /// </summary>
        public List<string> RemoveMemory(int id)
        {
            return Database.SelectGroup(connection =>
            {
                List<string> removed = new List<string>();
                ToolboxAttribute query = Database.ToggleStore<ToolboxAttribute>(true);
                query.IDParam.Value = (long)id;
                using (ActivatorDictionary reader = query.CloneFile())
                {
                    while (reader.Read())
                    {
                        removed.Add(reader.GetString(0));
                    }
                }
                return removed;
            }) ?? new List<string>();
        }

        public string GetSessionName(string sessionID)
        {
            return LoadSession(sessionID)?.TargetDescription;
        }

        /// <summary>
        /// A copy of the master file, made with SQLite's online backup into memory.
        /// </summary>
        public byte[] ExportData()
        {
            string copy = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            try
            {
                Database.SelectGroup(connection =>
                {
                    using (SqliteConnection target = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = copy }.ConnectionString))
                    {
                        target.Open();
                        connection.BackupDatabase(target);
                    }
                });
                SqliteConnection.ClearAllPools();
                return File.Exists(copy) ? File.ReadAllBytes(copy) : new byte[0];
            }
            finally
            {
                if (File.Exists(copy))
                {
                    File.Delete(copy);
                }
            }
        }

        public ISessionSnapshot[] GetSnapshots(string sessionID)
        {
            QueueSet session = LoadSession(sessionID);
            return session == null ? new ISessionSnapshot[0] : new ISessionSnapshot[] { session };
        }

        /// <summary>
        /// The session's hub sync state is kept in rows whose statement is hidden; none is read.
        /// </summary>
        public ISessionSyncState[] GetSyncStates(string sessionID)
        {
            return new ISessionSyncState[0];
        }

        public ValueTuple<long, string> GetSessionInfo(string sessionID)
        {
            QueueSet session = LoadSession(sessionID);
            return session == null ? new ValueTuple<long, string>(-1L, null) : new ValueTuple<long, string>(session.DbID, session.OriginalTarget);
        }

        public ISessionSnapshot[] GetAllSnapshots()
        {
            return GetSessionIDs().Select(LoadSession).Where(session => session != null).ToArray<ISessionSnapshot>();
        }

        public QueueSet LoadSession(string sessionID)
        {
            return Database.SelectGroup(connection =>
            {
                ToolboxOptions query = Database.ToggleStore<ToolboxOptions>(true);
                query.SessionID.Value = sessionID;
                using (ActivatorDictionary reader = query.CloneFile())
                {
                    return reader.Read() ? ToggleAssembly(reader) : null;
                }
            });
        }

        public string[] GetSessionIDs()
        {
            return Database.SelectGroup(connection =>
            {
                List<string> ids = new List<string>();
                using (ActivatorDictionary reader = Database.ToggleStore<PathQueue>(true).CloneFile())
                {
                    while (reader.Read())
                    {
                        ids.Add(reader.GetString(0));
                    }
                }
                return ids.ToArray();
            }) ?? new string[0];
        }

        public bool IsOpen()
        {
            return !disposed && Database != null && Database.FindNode(DateTime.UtcNow);
        }

        /// <summary>
        /// Closes and forgets the session's files and deletes them from disk.
        /// </summary>
        public void DeleteSession(string sessionID)
        {
            List<AssemblyTree> files = ReplaceStub(sessionID).ToList();
            if (DatabaseCache != null)
            {
                DatabaseCache.BatchBuildServer(sessionID);
                DatabaseCache.ToggleStore(sessionID);
                DatabaseCache.UnregisterDrive(sessionID);
            }
            foreach (AssemblyTree tree in files.Where(tree => !tree.CloneFile && tree.AllocateSolution == AssistantResolver.captionInstance))
            {
                using (AssemblyTree.BitmapStream stream = tree.CleanComponent())
                {
                    stream.CloneFile(true);
                }
                if (File.Exists(tree.PrintAddin))
                {
                    File.Delete(tree.PrintAddin);
                }
            }
        }

        /// <summary>
        /// Total size on disk of the session's files.
        /// </summary>
        public long GetSessionSize(string sessionID)
        {
            return ReplaceStub(sessionID).Where(tree => !tree.CloneFile && File.Exists(tree.PrintAddin)).Sum(tree => new FileInfo(tree.PrintAddin).Length);
        }

        /// <summary>
        /// Start of the session's first file and end of its last one; MinValue and MaxValue when
        /// it has none.
        /// </summary>
        public void GetSessionTimeRange(out DateTime start, out DateTime end, string sessionID)
        {
            AssemblyTree first = DatabaseCache?.CloneFile(sessionID);
            AssemblyTree last = DatabaseCache?.PrintAddin(sessionID);
            start = first == null ? DateTime.MinValue : first.CloseDialog.Start;
            end = last == null ? DateTime.MaxValue : last.CloseDialog.End;
        }

        /// <summary>
        /// Drops the session's entries for files still being written from the registry.
        /// </summary>
        public void FlushSession(string sessionID)
        {
            DatabaseCache?.BatchBuildServer(sessionID);
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            cancellation.Cancel();
            DatabaseCache?.Dispose();
            LegacyStorage?.Dispose();
            using (AssemblyTree.BitmapStream stream = Database.CleanComponent())
            {
                stream.CloneFile(true);
            }
        }
    }
}
