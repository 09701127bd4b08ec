using System;
using Seldevel.Controller;
using Seldevel.ExceptionManagement;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Common;
using Seldevel.Settings;

namespace CoreLib
{
    public class DeploymentSite : DeploymentManager, IDisposable
    {
        #region Retrieval + Settings

        public event Action<Exception> NavigateCondition;

        public event AddinTree IncreaseTextFile;

        public event AddinTree InsertToolbar;

        /// <summary>
        /// The start time is taken between the two DirectoryEventArgs.NavigateCondition calls, so
        /// the range runs from the value after the first call to the value after the second. Both
        /// hub IDs come back empty, and the node is always null.
        /// </summary>
        public AssemblyTree FindNode(String SessionUniqueID, out String HubSessionID, out String HubSentinelID, out DateTimeRange EndTimeAtLoaded)
        {
            HubSessionID = String.Empty;
            HubSentinelID = String.Empty;
            DateTime time = default(DateTime);
            DirectoryEventArgs.NavigateCondition(ref time);
            DateTime startTime = time;
            DirectoryEventArgs.NavigateCondition(ref time);
            EndTimeAtLoaded = new DateTimeRange(startTime, time);

            return null;
        }

        #endregion

        #region Interactivity

        public event DialogDictionary BatchBuildServer;

        /// <summary>
        /// Creates a new session context with the specified identifiers.
        /// </summary>
        public ActionStack AllocateSolution(String SessionID, String OriginalTarget, String MagnetoID = "", String SentinelID = "",
                                          Int64 HubSessionID = 0, Int64 HubSentinelID = 0, CollectorMode CollectorMode = CollectorMode.Local,
                                          bool FinalHopOnly = false)
        {
            // A new ContextFactory is built on every call. The collector mode and final-hop
            // arguments are not passed on, so the context shows its own defaults for them.
            return new ContextFactory()
            {
                SessionID = SessionID,
                OriginalTarget = OriginalTarget,
                MagnetoID = MagnetoID,
                SentinelID = SentinelID,
                HubSessionID = HubSentinelID
            };
        }

        /// <summary>
        /// Returns null rather than an empty string, unlike HideSymbol, so callers must check for
        /// null.
        /// </summary>
        public String EnableDirectory(String SessionUniqueID)
        {
            return null;
        }
        #endregion

        public void Dispose() { }

        #region Connectivity

        public Boolean RegisterTextFile()
        {
            return false;
        }

        public ISessionSnapshot[] RegisterPackage()
        {
            return FunctionInfo.NavigateCondition(0);
        }

        public ISessionSyncState[] CloneFile(String SessionUniqueID)
        {
            return ToolboxInvoker.NavigateCondition(0);
        }

        public ISessionSnapshot[] PrintAddin(String SessionUniqueID)
        {
            return FunctionInfo.NavigateCondition(0);
        }

        /// <summary>
        /// Each call hands back a fresh QueueSet, so callers never share one instance.
        /// </summary>
        public QueueSet CleanComponent(String SessionUniqueID)
        {
            return new QueueSet();
        }

        public void CloseDialog(int sampleSetID)
        {
        }

        public String[] ToggleStore()
        {
            return MenuItemInvoker.NavigateCondition(0);
        }
        #endregion

        #region Control
        #region Connectivity

        /// <summary>
        /// The returned context has no identifiers set: the string IDs are null and the numeric
        /// ones are zero.
        /// </summary>
        public ActionStack UpdateOutline(String SessionUniqueID, Boolean GenerateServer)
        {
            return new ContextFactory();
        }

        public void SelectGroup(SessionActionProvider InspectHosts, String SessionUniqueID, Int64 HubSessionID)
        {

        }

        public Int64 ExtractTemplate(String SessionUniqueID)
        {
            return 0;
        }
        #endregion
        #endregion

        /// <summary>
        /// Gets or sets the settings storage.
        /// </summary>
        public SettingStorage settingStorage
        {
            // Stays null until a caller assigns it.
            get { return settings; }
            set { settings = value; }
        }

        /// <summary>
        /// Both out values are always assigned. The end gets the lowest possible time and the
        /// approximate end the highest, so any comparison falls on a fixed side.
        /// </summary>
        public void UnregisterDrive(out DateTime EndDateTime, out DateTime ApproximateEndTime, String ClientUID) { EndDateTime = DateTime.MinValue; ApproximateEndTime = DateTime.MaxValue; }

        public void Join(bool Joined) { }

        public String HideSymbol(String Name)
        {
            return string.Empty;
        }

        /// <summary>
        /// Gets the master storage.
        /// </summary>
        public IPersistenceStore MasterStorage
        {
            get { return masterStorage; }
        }

        private SettingStorage settings;
        private readonly IPersistenceStore masterStorage;
    }
}
