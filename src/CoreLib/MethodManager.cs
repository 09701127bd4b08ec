using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Persistence;

namespace CoreLib
{
    /// <summary>
    /// Storage side of one session (the per-session ActionStack NodeEditor builds): its ids, its
    /// persistence mode and the session file that covers each point in time, one file per
    /// period of the master storage's scope.
    /// </summary>
    public partial class MethodManager
    {
        private readonly NodeEditor owner;
        private readonly Action<Exception> errorHandler;
        private readonly TreeNodeSettings masterStorage;
        private readonly AssemblyTree primaryAssembly;
        private AssemblyTree currentAssembly;
        private SessionPersistenceMode persistenceMode = SessionPersistenceMode.PersistLocally;
        private bool closed;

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
            persistenceMode = mode;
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
            foreach (AssemblyTree tree in new[] { primaryAssembly, currentAssembly })
            {
                using (AssemblyTree.BitmapStream stream = tree.CleanComponent())
                {
                    stream.CloneFile(false);
                }
            }
        }
    }
}
