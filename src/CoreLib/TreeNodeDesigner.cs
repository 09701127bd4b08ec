/*
 * Keeps an in-memory index of AssemblyTree items grouped by session id string, each group a
 * PaneDictionary list kept ordered by CloseDialog.Start. The index is loaded from a SQLite table
 * at construction and then served to callers by session. Lookups first read the dictionary under
 * lock(this), then work on the group under a lock on the group itself. Range queries stamp each
 * hit's persistence UpdateOutline with the current UTC time, and a background loop started after
 * loading calls CloneFile(false) on qualifying items that have gone a minute without such a stamp.
 * Connections handed back through each item's captionInstance event are closed on the thread pool,
 * and shutdown waits until every tracked close has finished.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Utils;
using Seldevel.Common;

namespace CoreLib
{
    /// <summary>
    /// Dispose flushes every item and then blocks until all queued connection closes have finished.
    /// </summary>
    public class TreeNodeDesigner : IDisposable
    {
        /// <summary>
        /// Groups keyed by session id. Adding and looking up groups is guarded by lock(this), while
        /// each group's contents are guarded by locking that group.
        /// </summary>
        readonly Dictionary<string, PaneDictionary> browsePane;
        /// <summary>
        /// Token that stops the 30-second loop started by HideSymbol.
        /// </summary>
        readonly CancellationToken managePackage;
        /// <summary>
        /// Callback invoked with the item and the error when an item raises its UpdateOutline
        /// event; it is wired up in CloseDialog.
        /// </summary>
        readonly Action<AssemblyTree, Exception> deleteExtension;
        AssemblyTree wizardCollection;
        /// <summary>
        /// Starts signaled. It is reset while any connection in openConnectionList is still
        /// closing, and set again once the list empties.
        /// </summary>
        readonly ManualResetEvent dbQueueEmptyEvent = new ManualResetEvent(true);
        /// <summary>
        /// Connections whose close is in progress, guarded by locking the list itself.
        /// </summary>
        readonly List<SqliteConnection> openConnectionList = new List<SqliteConnection>();

        public TreeNodeDesigner(AssemblyTree browsePane, AssemblyTree wizardCollection,
            CancellationToken _manageProject, Action<AssemblyTree, Exception> deleteExtension)
        {
            this.managePackage = _manageProject;
            this.deleteExtension = deleteExtension;
            this.browsePane = new Dictionary<string, PaneDictionary>();
            // LoadPane runs last because it fills browsePane and starts the background loop, and
            // both rely on the fields assigned above.
            LoadPane(browsePane, wizardCollection);
        }

        public AssemblyTree LegacyDatabase {
            get { return wizardCollection; }
            set { wizardCollection = value; }
        }

        public void NavigateCondition()
        {
            // Calls CloneFile(false) on every item's persistence across all groups before waiting
            // on pending connection closes.
            lock(this){foreach (var reminder in browsePane.Values) {
                foreach (var reminderIndependent in reminder) {
                    using (var reminderPersistence = reminderIndependent.CleanComponent())
                        reminderPersistence.CloneFile(false);
                }
            }}
            // Blocks with no timeout until IncreaseTextFile's cleanup tasks have drained
            // openConnectionList.
            bool result = dbQueueEmptyEvent.WaitOne();
        }

        public void Dispose()
        {
            NavigateCondition();
        }
        
        /// <summary>
        /// Returns the live group for the session, or a fresh empty list that is not stored, so
        /// anything added to it is not registered.
        /// </summary>
        public PaneDictionary UpdateOutline(string tfsAddressList) {
            lock (this) {
                PaneDictionary logFile;

                if (this.browsePane.TryGetValue(tfsAddressList, out logFile)) {
                    return logFile;
                }
                return new PaneDictionary();
            }
        }

        /// <summary>
        /// Returns FunctionSettings.captionInstance when the session is unknown, otherwise the
        /// first item flagged ExtractTemplate, or null if none is flagged.
        /// </summary>
        public AssemblyTree AllocateSolution(string tfsAddressList)
        {
            lock (this) {
                PaneDictionary reminderList;
                browsePane.TryGetValue(tfsAddressList, out reminderList);
                return reminderList == null
                    ? FunctionSettings.captionInstance
                    : reminderList.Where(reminder => reminder.ExtractTemplate).FirstOrDefault();
            }
        }

        /// <summary>
        /// Starting from the given item, walks the items whose range fits inside that item's range
        /// and switches to any whose PackageLayout scalar date is earlier than the current choice's
        /// start. A DBNull scalar maps to DateTime.MaxValue, so that candidate is never chosen. The
        /// candidate list is fetched once, but because capturedReminder changes inside the loop,
        /// each later candidate is compared against the latest pick.
        /// </summary>
        AssemblyTree RegisterPackage(AssemblyTree reminder) {
            var capturedReminder = reminder;
            foreach (var reminderOutstanding in RegisterTextFile(
                    capturedReminder.SessionID, capturedReminder.CloseDialog.Start, capturedReminder.CloseDialog.End)) {
                    var earliestReminderDate = reminderOutstanding.SelectGroup(connection => {
                        var query = reminderOutstanding.ToggleStore<PackageLayout>(true);
                        query.SessionParam.Value = capturedReminder.SessionDbID;
                        object value = query.EnableDirectory();
                        return value != DBNull.Value
                            ? SolutionManagerBitmapScope.CloneFile(Convert.ToInt64(value))
                            : DateTime.MaxValue;
                    });
                    // Example: a current start of 10:00 and a query date of 09:30 switch to this
                    // candidate, and any later candidate must then beat this candidate's start.
                    if (capturedReminder.CloseDialog.Start > earliestReminderDate) {
                        capturedReminder = reminderOutstanding;
                    }
            }
            return capturedReminder;
        }

        /// <summary>
        /// Mirrors RegisterPackage for the end of the range. It switches to a candidate whose
        /// TextFileSet scalar date falls after the current choice's end, with DBNull mapped to
        /// DateTime.MinValue so that candidate never wins.
        /// </summary>
        AssemblyTree ExtractTemplate(AssemblyTree reminder) {
            var capturedReminder = reminder;
            var signedReminders = RegisterTextFile(
                    capturedReminder.SessionID, capturedReminder.CloseDialog.Start, capturedReminder.CloseDialog.End);
            if (signedReminders == null)
                return capturedReminder;
            foreach (var reminderOutstanding in signedReminders) {
                var latestReminderDate = reminderOutstanding.SelectGroup(connection => {
                    var query = reminderOutstanding.ToggleStore<TextFileSet>(true);
                    query.SessionParam.Value = capturedReminder.SessionDbID;
                    object value = query.EnableDirectory();
                    return value != DBNull.Value
                        ? SolutionManagerBitmapScope.CloneFile(Convert.ToInt64(value))
                        : DateTime.MinValue;
                });
                if (capturedReminder.CloseDialog.End < latestReminderDate) {
                    capturedReminder = reminderOutstanding;
                }
            }
            return capturedReminder;
        }

        /// <summary>
        /// Returns the group's cached uriPosition, or null for an unknown session. The value is
        /// computed once from the item with the earliest CloseDialog.Start, refined through
        /// RegisterPackage. The dictionary lock is released before the group lock is taken.
        /// </summary>
        public AssemblyTree CloneFile(string tfsAddressList) {
            PaneDictionary reminderList;
            lock (this) {
                this.browsePane.TryGetValue(tfsAddressList, out reminderList);
            }

            if (reminderList == null)
                return null;
            // The ?? assignment under the group lock means the first caller computes and stores
            // the value, and later callers reuse it.
            lock (reminderList) {
                return reminderList.uriPosition
                    ?? (reminderList.uriPosition =
                        RegisterPackage(EnumerableExtensions.MinBy(reminderList, t => t.CloseDialog.Start)));
            }
        }

        /// <summary>
        /// Works like CloneFile(string) for the latest end: it caches captionInstance from the item
        /// with the greatest CloseDialog.End, refined through ExtractTemplate.
        /// CleanComponent(string, ...) can overwrite this cache.
        /// </summary>
        public AssemblyTree PrintAddin(string tfsAddressList) {
            PaneDictionary reminderList;
            lock (this) {
                this.browsePane.TryGetValue(tfsAddressList, out reminderList);
            }

            if (reminderList == null)
                return null;
            lock (reminderList) {
                return reminderList.captionInstance
                    ?? (reminderList.captionInstance =
                        this.ExtractTemplate(EnumerableExtensions.MaxBy(reminderList, t => t.CloseDialog.End)));
            }
        }

        /// <summary>
        /// Collects the session's items whose persisted RegisterPackage is at or after the first
        /// bound and whose AllocateSolution is at or before the second. For example, bounds 08:00
        /// and 12:00 match an item stored with 09:00 and 11:00, but not one stored with 07:00 and
        /// 11:00. Each match gets UpdateOutline set to one shared UTC timestamp, which keeps
        /// HideSymbol from flushing it. Unknown sessions, no matches and any exception all return
        /// SelectionInfo.captionInstance.
        /// </summary>
        public List<AssemblyTree> RegisterTextFile(string tfsAddressList, DateTime remindersEarlierThan,
            DateTime remindersLaterThan, bool useEditingSession = false) {
            DateTime sessionLocalTime = DateTime.UtcNow;
            PaneDictionary reminderList;
            try {
                lock (this) {
                    this.browsePane.TryGetValue(tfsAddressList, out reminderList);
                }

                if (reminderList == null) {
                    return SelectionInfo.captionInstance;
                }
                var matchingReminders = new List<AssemblyTree>();
                lock (reminderList) {
                    foreach (AssemblyTree reminder in reminderList) {
                        using (var reminderPersistence = reminder.CleanComponent()) {
                            bool insideDateRange = 
                                remindersEarlierThan <= reminderPersistence.RegisterPackage
                                && reminderPersistence.AllocateSolution <= remindersLaterThan;
                            // Items whose CloneFile flag is false also need their PrintAddin file
                            // on disk to count as a match.
                            if (!reminder.CloneFile && insideDateRange)
                                insideDateRange = File.Exists(reminder.PrintAddin);
                            if (insideDateRange)
                            {
                                reminderPersistence.UpdateOutline = sessionLocalTime;
                                matchingReminders.Add(reminder);
                            }
                        }
                    }
                    if (!matchingReminders.Any())
                        return SelectionInfo.captionInstance;
                }
                // With useEditingSession, ExtractTemplate items are dropped only after stamping,
                // so they are still marked as used.
                return useEditingSession
                    ? matchingReminders.Where(t=>!t.ExtractTemplate).ToList()
                    : matchingReminders;
            }
            catch (Exception ex) {
                Trace.WriteLine(ex.ToString());
                return SelectionInfo.captionInstance;
            }
        }


        /// <summary>
        /// Returns the first item in list order whose persisted AllocateSolution is at or before
        /// the first bound and whose RegisterPackage is at or after the second. That item is
        /// stamped as used and stored as the group's captionInstance cache, which PrintAddin
        /// returns. Example: bounds 10:00 and 11:00 match an item with AllocateSolution 09:00 and
        /// RegisterPackage 12:00. Any exception yields FunctionSettings.captionInstance.
        /// </summary>
        public AssemblyTree CleanComponent( string tfsAddressList, DateTime remindersEarlierThan,
            DateTime remindersLaterThan) {
            DateTime sessionLocalTime = DateTime.UtcNow;
            PaneDictionary reminderList;

            try {
                lock (this) {
                    this.browsePane.TryGetValue(tfsAddressList, out reminderList);
                }

                if (reminderList == null) {
                    return FunctionSettings.captionInstance;
                }
                // Assign result we can return by default in case no reminders match below
                AssemblyTree result = FunctionSettings.captionInstance;
                lock (reminderList) {
                    foreach (AssemblyTree reminder in reminderList)
                        using (var reminderPersistence = reminder.CleanComponent()) {
                            if (remindersEarlierThan >= reminderPersistence.AllocateSolution &&
                                reminderPersistence.RegisterPackage >= remindersLaterThan) {
                                reminderPersistence.UpdateOutline = sessionLocalTime;
                                result = reminder;
                                reminderList.captionInstance = result;
                                break;
                            }
                        }
                }
                return result;
            }
            catch (Exception) {
                return FunctionSettings.captionInstance;
            }
        }

        /// <summary>
        /// Adds an item to its session's group. A new session gets a one-item group. Otherwise the
        /// item is skipped if another item has the same PrintAddin, and if not, it is inserted
        /// after the last item whose CloseDialog.Start is earlier than the new item's persisted
        /// ExtractTemplate.Start.
        /// </summary>
        public void CloseDialog(AssemblyTree reminder, string tfsAddressList) {
            var capturedReminder = reminder;
            // This check means connection cleanup is attached here only when the event has no
            // handler yet.
            if (capturedReminder.captionInstance == null) {
                capturedReminder.captionInstance += IncreaseTextFile;
            }

            PaneDictionary reminderList;
            // Don't enter reminderList lock from within dictionary lock
            lock (this) {
                if (!this.browsePane.TryGetValue(tfsAddressList, out reminderList) || reminderList == null) {
                    // The item's UpdateOutline event reports errors through deleteExtension, and
                    // its NavigateCondition event removes and flushes it through SelectGroup.
                    capturedReminder.UpdateOutline += error => this.deleteExtension(reminder, error);
                    capturedReminder.NavigateCondition += () => this.SelectGroup(reminder);
                    reminderList = new PaneDictionary {reminder};
                    this.browsePane[tfsAddressList] = reminderList;
                    return;
                }
            }

            DateTimeRange capturedReminderTime;
            // Reads the persisted range before the group lock is entered.
            using (var capturedRemindersPersistence = reminder.CleanComponent()) {
                capturedReminderTime = capturedRemindersPersistence.ExtractTemplate;
            }

            lock (reminderList) {
                // Don't add a reminder if it already exists
                if (reminderList.Any(t => t.PrintAddin.Equals(capturedReminder.PrintAddin)))
                    return;

                // Set index of new reminder, then insert into reminder list in sorted position
                capturedReminder.UpdateOutline += error => this.deleteExtension(capturedReminder, error);
                capturedReminder.NavigateCondition += () => this.SelectGroup(capturedReminder);
                if (reminderList.Any()) {
                    // Example: with starts 1, 3, 5 and a new start of 4, the last earlier item is
                    // 3 at index 1, so the new item goes to index 2 and the list becomes 1, 3, 4,
                    // 5. A new start of 0 finds no earlier item and goes to index 0. A new start
                    // of 6 finds the final item and is appended.
                    var lastPassedReminder = reminderList.LastOrDefault(t => t.CloseDialog.Start < capturedReminderTime.Start);
                    if (lastPassedReminder == null) {
                        reminderList.Insert(0, reminder);
                    }
                    else {
                        var rIndexOfLastPassedReminder = reminderList.IndexOf(lastPassedReminder);
                        if (rIndexOfLastPassedReminder != reminderList.Count() - 1) {
                            reminderList.Insert(rIndexOfLastPassedReminder + 1, capturedReminder);
                        }

                        else {
                            reminderList.Add(capturedReminder);
                        }
                    }
                    
                }
                else {
                    reminderList.Add(capturedReminder);
                }
            }
        }

        /// <summary>
        /// True when the session's group holds any item flagged ExtractTemplate; false for unknown
        /// sessions.
        /// </summary>
        public bool EnableDirectory(string tfsAddressList) {
            lock (this) {
                PaneDictionary reminderList;
                this.browsePane.TryGetValue(tfsAddressList, out reminderList);
                return reminderList == null
                    ? false
                    : reminderList.Any(e => e.ExtractTemplate);
            }
        }

        /// <summary>
        /// Attached to each item's captionInstance event. A connection that is neither Closed nor
        /// Broken is tracked and closed on the thread pool instead of on the caller's thread.
        /// </summary>
        void IncreaseTextFile(SqliteConnection conn) {
            if (conn != null) {
                if (conn.State != ConnectionState.Closed && conn.State != ConnectionState.Broken) {
                    lock (this.openConnectionList) {
                        // Adding to the list and resetting the event under one lock keeps the
                        // event unsignaled for as long as the list is nonempty.
                        this.openConnectionList.Add(conn);
                        bool result = this.dbQueueEmptyEvent.Reset();
                    }

                    var cleanupTask = Task.Run(() => {
                        try {
                            conn.Close();
                        }
                        finally {
                            // The removal sits in finally, so a throwing Close still lets
                            // NavigateCondition's wait finish. The connection is disposed only
                            // after it has left the list.
                            lock (this.openConnectionList) {
                                bool result = this.openConnectionList.Remove(conn);
                                if (this.openConnectionList.Count == 0)
                                    this.dbQueueEmptyEvent.Set();
                            }
                        }

                        conn.Dispose();
                    });
                }
            }
        }

        public void InsertToolbar()
        {
            // Drops every ExtractTemplate item from every group without flushing it, under a lock
            // on the dictionary object.
            lock(browsePane){foreach(var lastAssemblyInfo in browsePane.Values)lastAssemblyInfo.RemoveAll(t => t.ExtractTemplate);}
        }

        /// <summary>
        /// Removes the session's ExtractTemplate items without flushing them.
        /// </summary>
        public void BatchBuildServer(string tfsAddressList)
        {
            lock (this) {
                PaneDictionary localLastReminders;
                if (this.browsePane.TryGetValue(tfsAddressList, out localLastReminders)) {
                    if (localLastReminders != null) {
                        lock (localLastReminders)
                            localLastReminders.RemoveAll(t => t.ExtractTemplate);
                    }
                }
            }
        }

        /// <summary>
        /// Flushes each non-ExtractTemplate item with CloneFile(false) and then removes them,
        /// leaving only ExtractTemplate items in the group.
        /// </summary>
        public void ToggleStore(string tfsAddressList)
        {
            lock (this) {
                PaneDictionary localLastReminders;
                if (this.browsePane.TryGetValue(tfsAddressList, out localLastReminders)) {
                    if (localLastReminders != null) {
                        lock (localLastReminders)
                        {
                            localLastReminders.Where(t => !t.ExtractTemplate).ToList().ForEach(t => {
                                using (var reminderPersistence = t.CleanComponent())
                                    reminderPersistence.CloneFile(false);
                            });
                            localLastReminders.RemoveAll(t => !t.ExtractTemplate);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Target of each item's NavigateCondition event. It removes the item from its session's
        /// group, then flushes it after both locks are released.
        /// </summary>
        void SelectGroup(AssemblyTree reminder)
        {
            lock (this){
                PaneDictionary localLastReminders;
                if (this.browsePane.TryGetValue(reminder.SessionID, out localLastReminders)) {
                    if (localLastReminders != null) {
                        lock (localLastReminders)
                            localLastReminders.Remove(reminder);
                    }
                }
            }

            using (var reminderPersistence = reminder.CleanComponent())
                reminderPersistence.CloneFile(false);
        }

        /// <summary>
        /// Reads stored rows and rebuilds one item per row, then registers each through
        /// CloseDialog. Column 0 is the id, 1 the description, 2 the project, 3 and 4 integers
        /// converted to dates, and 5 the session id. Holding lock(this) here is allowed because
        /// CloseDialog's own lock(this) re-enters the same monitor on this thread.
        /// </summary>
        void LoadPane(AssemblyTree browsePane, AssemblyTree wizardCollection)
        {
            lock (this)
                using (var dbHelper = browsePane.RegisterTextFile())
                using (var reminderDisplaySettings = dbHelper.CleanComponent<WindowFactory>(false))
                using (var reader = reminderDisplaySettings.CloneFile()) {
                    while (reader .Read()) {
                        string reminderDescription = reader.GetString(1);
                        string reminderTfsProject = reader.GetString(2);
                        bool reminderHasNoTfsProject = reminderTfsProject.Length == 0;
                        string reminderNotePath = System.IO.Path.Combine(NodeEditor.childUserData,
                            StubToken.NavigateCondition(11825), reminderTfsProject, reminderDescription);
                        DateTime dbAlarmDate = SolutionManagerBitmapScope.CloneFile(reader.GetInt64(4));
                        DateTime dbRepeatingAlarmDate = SolutionManagerBitmapScope.CloneFile(reader.GetInt64(3));
                        string sessionID = reader.GetString(5);
                        long dbID = reader.GetInt64(0);

                        // A row without a project needs wizardCollection to build from, and a row
                        // with a project needs its note file on disk; any other row is skipped.
                        if (reminderHasNoTfsProject && wizardCollection == null) {
                            continue;
                        }

                        if (!reminderHasNoTfsProject && !File.Exists(reminderNotePath)) {
                            continue;
                        }

                        var persistedReminder = reminderHasNoTfsProject
                            ? wizardCollection.BatchBuildServer(wizardCollection)
                            : new AssemblyTree(reminderDescription, reminderTfsProject, false, AssistantResolver.captionInstance);
                        persistedReminder.captionInstance += IncreaseTextFile;
                        // Values are written through persistence before CloseDialog, so later
                        // range queries see the stored dates.
                        using (var persistence = persistedReminder.CleanComponent()) {
                            persistence.RegisterPackage = dbAlarmDate;
                            persistence.AllocateSolution = dbRepeatingAlarmDate;
                            persistedReminder.SessionDbID = dbID;
                            persistedReminder.SessionID = sessionID;
                        }
                        CloseDialog(persistedReminder, persistedReminder.SessionID);
                    }
                }
            // The flush loop starts only after loading, once the groups are filled.
            HideSymbol();
        }

        /// <summary>
        /// Every 30 seconds, snapshots the items whose EnableDirectory() is true under lock(this).
        /// Outside the lock, it flushes with CloneFile(false) those not stamped in the last minute
        /// and flagged neither ExtractTemplate nor CloneFile. Cancelling managePackage makes the
        /// delay throw, which ends the loop.
        /// </summary>
        void HideSymbol()
        {
            Task.Factory.StartNew(async state =>
            {
                while (!this.managePackage.IsCancellationRequested)
                {
                    await Task.Delay(TimeSpan.FromSeconds(30), this.managePackage);
                    // Example: at 12:00:30 the cutoff is 11:59:30, so an item stamped at 11:59:45
                    // by a range query is kept for this pass.
                    var outstandingLoopDetectionTime = DateTime.UtcNow.Subtract(TimeSpan.FromMinutes(1));
                    var outstandingReminders = new List<AssemblyTree>();
                    lock (this) {
                        foreach (var reminderG in browsePane.Values)
                            foreach (var reminderOutstanding in reminderG.Where(at => at.EnableDirectory()))
                                outstandingReminders.Add(reminderOutstanding);
                    }

                    foreach (var reminderOutstanding in outstandingReminders)
                    {
                        using (var reminderPersistence = reminderOutstanding.CleanComponent())
                        {
                            if (reminderPersistence.UpdateOutline > outstandingLoopDetectionTime ||
                                reminderOutstanding.ExtractTemplate || reminderOutstanding.CloneFile)
                                continue;
                            reminderPersistence.CloneFile(false);
                        }
                    }
                }
            }, TaskCreationOptions.LongRunning, this.managePackage);
        }

        /// <summary>
        /// Flushes and then removes the session's items whose CloneFile flag is true.
        /// </summary>
        public void UnregisterDrive(string tfsAddressList)
        {
            lock (this) {
                PaneDictionary lastReminderList;
                if (this.browsePane.TryGetValue(tfsAddressList, out lastReminderList)) {
                    if (lastReminderList != null) {
                        lock (lastReminderList)
                        {
                            lastReminderList.Where(t => t.CloneFile).ToList().ForEach(t => {
                                using (var reminderPersistence = t.CleanComponent())
                                    reminderPersistence.CloneFile(false);
                            });
                            lastReminderList.RemoveAll(t => t.CloneFile);
                        }
                    }
                }
            }
        }
    }
}
