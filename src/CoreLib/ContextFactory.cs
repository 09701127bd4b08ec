using System;
using System.Collections.Generic;
using Seldevel.Model;
using Seldevel.ExceptionManagement;
using Seldevel.Settings;
using Seldevel.Controller;
using Seldevel.Persistence;

namespace CoreLib
{
    public class ContextFactory : ActionStack
    {
        /// <summary>
        /// Starts at -1 and has no assignment in this class, so DbID reads -1 for every instance.
        /// </summary>
        private long dbID = -1;

        public long DbID
        {
            get { return dbID; }
            private set { dbID = value; }
        }

        public long HubSessionID { get; set; }

        public SessionPersistenceMode PersistenceMode
        {
            // This is a constant and does not depend on any mode passed to ExtractTemplate.
            get { return SessionPersistenceMode.PersistLocally; }
        }

        public DynamicDnsMode DynamicDnsMode
        {
            // This is fixed at Off, and PrintAddin does not change it.
            get { return DynamicDnsMode.Off; }
        }

        public bool FinalHopOnly
        {
            get { return false; }
        }

        public void PrintAddin(DynamicDnsMode mode)
        {
        }

        public void RegisterTextFile(bool enabled)
        {
        }

        public CollectorMode CollectorMode { get; set; }

        public event Action AllocateSolution;

        public event DriveLayout NavigateCondition;

        public event DynamicDnsModeChangedHandler UpdateOutline;

        public event Action<DirectoryHelper> RegisterPackage;

        public int AdHocLoadCycles
        {
            get { return 0; }
        }

        public bool PrintMemory
        {
            get { return false; }
        }

        /// <summary>
        /// Nothing is stored, so this reports false.
        /// </summary>
        public bool CloneFile(OptionsTable table, Hosts host, bool persist = true)
        {
            return false;
        }

        public void CleanComponent(OptionsTable table, Hosts host, ProgressInfo progress)
        {
        }

        public void EnableDirectory(ContextEditor entry, OptionsTable table, Hosts host)
        {
        }

        public void InsertToolbar(DirectoryHelper item, OptionsTable table, Hosts host)
        {
        }

        public void IncreaseTextFile(DirectoryHelper item, OptionsTable table, Hosts host, long id)
        {
        }

        /// <summary>
        /// Always null, so callers must handle a missing entry.
        /// </summary>
        public ContextEditor SelectGroup(OptionsTable table, Hosts host, long id)
        {
            return null;
        }

        public void ToggleStore(OptionsTable table, Hosts host, out DateTime start, out DateTime end)
        {
            // DateTime.UtcNow is read twice, so end may be a tick after start.
            start = DateTime.UtcNow;
            end = DateTime.UtcNow;
        }

        public void ToggleStore(OptionsTable table, Hosts host, AssemblyTree node)
        {
        }

        public void HideSymbol(OptionsTable table, Hosts host, DateTime start, DateTime end, int first, int count)
        {
        }

        public void HideDatabase()
        {
        }

        public string SessionID { get; set; }

        public string SentinelID { get; set; }

        public long HubSentinelID { get; set; }

        public string MagnetoID { get; set; }

        public string OriginalTarget { get; set; }

        public DateTime StartDateTime { get; set; }

        public DateTime EndTimeAtLoaded { get; set; }

        public ReferenceContext TargetHost { get; set; }

        public void DisposeToolbar()
        {
        }

        public void DeleteActivity(TreeNodeDictionary nodes)
        {
        }

        public void QuoteActivator(int value)
        {
        }

        public void GenerateStub(ReferenceContext target)
        {
        }

        public void ExtractTemplate(SessionPersistenceMode mode)
        {
        }

        public void ClearSymbol(OptionsTable table, Hosts host, DateTime start, DateTime end)
        {
        }

        public void ListToolbox(OptionsTable table, DateTime since, int count)
        {
        }

        public void CloseDialog()
        {
        }

        /// <summary>
        /// Always null, so callers must handle a missing entry.
        /// </summary>
        public ContextEditor FindNode(OptionsTable table, Hosts host, DateTime time)
        {
            return null;
        }

        public ArraySegment<DirectoryHelper> BatchBuildServer(OptionsTable table, Hosts host, DateTime start, DateTime end)
        {
            // This starts as default(ArraySegment), whose Array is null. The result is whatever
            // ControlType.NavigateCondition leaves in it.
            ArraySegment<DirectoryHelper> items = default(ArraySegment<DirectoryHelper>);
            ControlType.NavigateCondition(ref items);
            return items;
        }

        public DirectoryHelper[] BatchBuildServer(OptionsTable table, Hosts host, long fromID, long toID, int count)
        {
            return SelectionOptions.NavigateCondition(0);
        }

        public List<ContextEditor> Join(OptionsTable table, Hosts host, int count)
        {
            // A new empty list is returned on each call, so it is never null and callers may
            // change it freely.
            return new List<ContextEditor>();
        }

        public void UnregisterDrive(Hosts host)
        {
        }

        public DomainTree AggregateSampleRequests
        {
            // Every read throws, so this property must not be touched by code that enumerates
            // properties or binds to them.
            get { throw new InvalidOperationException(); }
        }

        public void IncreaseReference()
        {
        }

        public void ReplaceStub(OptionsTable table, List<DirectoryHelper> items)
        {
        }

        public void CloseStream(Hosts host)
        {
        }

        public void EnablePage(long id, ExceptionBundle bundle)
        {
        }

        public List<ExceptionBundle> SearchPane()
        {
            return new List<ExceptionBundle>();
        }

        public void ShowStore()
        {
        }

        public void Check(long id)
        {
        }

        public bool QuoteTemplate
        {
            get { return false; }
        }
    }
}
