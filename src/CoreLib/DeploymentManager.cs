/*
 * Declares a disposable contract in which two methods return ActionStack values for given strings
 * and options. Other methods list session snapshots and sync states for a string, and one exposes
 * an IPersistenceStore as MasterStorage. Failures are reported through an Exception event, while
 * two events carry a single string and one carries a list of strings.
 */
using System;
using Seldevel.Common;
using Seldevel.Persistence;
using Seldevel.Controller;

namespace CoreLib
{
    public interface DeploymentManager : IDisposable
    {
        event Action<Exception> NavigateCondition;
        ActionStack UpdateOutline(string captionInstance, bool uriPosition);
        /// <summary>
        /// Only the first two strings are required. Omitted arguments become empty strings, 0,
        /// CollectorMode.Local and false, and these values are fixed into each call site when it is
        /// compiled.
        /// </summary>
        ActionStack AllocateSolution(string captionInstance, string uriPosition, string variableHeader = "", string childUserData = "", long firstName = 0L, long syncObjectList = 0L, CollectorMode currentPath = CollectorMode.Local, bool parentColor = false);
        ISessionSnapshot[] RegisterPackage();
        long ExtractTemplate(string captionInstance);
        ISessionSyncState[] CloneFile(string captionInstance);
        ISessionSnapshot[] PrintAddin(string captionInstance);
        bool RegisterTextFile();
        QueueSet CleanComponent(string captionInstance);
        void CloseDialog(int captionInstance);
        string EnableDirectory(string captionInstance);
        event AddinTree IncreaseTextFile;
        event AddinTree InsertToolbar;
        event DialogDictionary BatchBuildServer;
        string[] ToggleStore();
        void SelectGroup(SessionActionProvider captionInstance, string uriPosition, long variableHeader);
        void Join(bool captionInstance);
        string HideSymbol(string captionInstance);
        void UnregisterDrive(out DateTime captionInstance, out DateTime uriPosition, string variableHeader);
        IPersistenceStore MasterStorage { get; }
        /// <summary>
        /// Returns an AssemblyTree and must set three out values, two strings and a DateTimeRange,
        /// on every return path.
        /// </summary>
        AssemblyTree FindNode(string captionInstance, out string uriPosition, out string variableHeader, out DateTimeRange childUserData);
    }
}
