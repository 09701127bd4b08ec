/*
 * Declares a contract with identifier properties in string and long pairs, a settable
 * CollectorMode, and persistence and dynamic DNS modes that have getters only. It also carries
 * several events and many queries and actions that take an OptionsTable and Hosts pair, often
 * narrowed by DateTime bounds or numeric limits. When a caller goes through this interface, the
 * optional parameter defaults declared here are the ones it gets, whatever an implementation
 * declares.
 */
using System;
using System.Collections.Generic;
using Seldevel.Alerts;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.ExceptionManagement;
using Seldevel.Persistence;

namespace CoreLib
{
    public interface ActionStack
    {
        event DriveLayout NavigateCondition;
        event DynamicDnsModeChangedHandler UpdateOutline;
        /// <summary>
        /// DbID has only a getter, while every other identifier property here can also be
        /// reassigned.
        /// </summary>
        long DbID { get; }
        string SessionID { get; set; }
        long HubSessionID { get; set; }
        string SentinelID { get; set; }
        long HubSentinelID { get; set; }
        string MagnetoID { get; set; }
        CollectorMode CollectorMode { get; set; }
        SessionPersistenceMode PersistenceMode { get; }
        event Action AllocateSolution;
        event Action<DirectoryHelper> RegisterPackage;

        /// <summary>
        /// Takes the type that PersistenceMode returns; that property has no setter, so this is the
        /// only member here that accepts a SessionPersistenceMode.
        /// </summary>
        void ExtractTemplate(SessionPersistenceMode captionInstance);
        /// <summary>
        /// A caller that leaves out the last argument passes true. The default is fixed into each
        /// call site at compile time, so changing it means rebuilding the callers.
        /// </summary>
        bool CloneFile(OptionsTable captionInstance, Hosts uriPosition, bool variableHeader = true);
        DynamicDnsMode DynamicDnsMode { get; }

        /// <summary>
        /// Accepts the type that the DynamicDnsMode getter returns; that getter has no setter of
        /// its own.
        /// </summary>
        void PrintAddin(DynamicDnsMode captionInstance);
        void RegisterTextFile(bool captionInstance);
        bool FinalHopOnly { get; }
        int AdHocLoadCycles { get; }
        string OriginalTarget { get; set; }
        void CleanComponent(OptionsTable captionInstance, Hosts uriPosition, ProgressInfo variableHeader);
        void CloseDialog();
        void EnableDirectory(ContextEditor captionInstance, OptionsTable uriPosition, Hosts variableHeader);
        void IncreaseTextFile(DirectoryHelper captionInstance, OptionsTable uriPosition, Hosts variableHeader, long childUserData);
        void InsertToolbar(DirectoryHelper captionInstance, OptionsTable uriPosition, Hosts variableHeader);
        /// <summary>
        /// The argument types pick which overload binds: two longs plus an int return a whole
        /// array, while two DateTime values return the segment below.
        /// </summary>
        DirectoryHelper[] BatchBuildServer(OptionsTable captionInstance, Hosts uriPosition, long variableHeader, long childUserData, int firstName);
        /// <summary>
        /// Returns an ArraySegment, so readers must respect its Offset and Count rather than
        /// reading the whole underlying array.
        /// </summary>
        ArraySegment<DirectoryHelper> BatchBuildServer(OptionsTable captionInstance, Hosts uriPosition, DateTime variableHeader, DateTime childUserData);
        /// <summary>
        /// Implementations must assign both out DateTime values before returning; the overload
        /// below takes an AssemblyTree instead.
        /// </summary>
        void ToggleStore(OptionsTable captionInstance, Hosts uriPosition, out DateTime variableHeader, out DateTime childUserData);
        void ToggleStore(OptionsTable captionInstance, Hosts uriPosition, AssemblyTree variableHeader);
        ContextEditor SelectGroup(OptionsTable captionInstance, Hosts uriPosition, long variableHeader);
        List<ContextEditor> Join(OptionsTable captionInstance, Hosts uriPosition, int variableHeader);
        /// <summary>
        /// Takes two time bounds and two integer limits. Argument order matters, because adjacent
        /// parameters share a type. The last limit defaults to no limit when the caller leaves it out.
        /// </summary>
        void HideSymbol(OptionsTable captionInstance, Hosts uriPosition, DateTime variableHeader, DateTime childUserData, int firstName, int syncObjectList = int.MaxValue);
        void UnregisterDrive(Hosts captionInstance);
        ContextEditor FindNode(OptionsTable captionInstance, Hosts uriPosition, DateTime variableHeader);
        void ClearSymbol(OptionsTable captionInstance, Hosts uriPosition, DateTime variableHeader, DateTime childUserData);
        void DeleteActivity(TreeNodeDictionary captionInstance);
        void QuoteActivator(int captionInstance);
        void HideDatabase();
        void DisposeToolbar();
        bool PrintMemory { get; }
        void GenerateStub(ReferenceContext captionInstance);
        DomainTree AggregateSampleRequests { get; }
        void IncreaseReference();
        void ReplaceStub(OptionsTable captionInstance, List<DirectoryHelper> uriPosition);
        void CloseStream(Hosts captionInstance);
        void EnablePage(long captionInstance, ExceptionBundle uriPosition);
        List<ExceptionBundle> SearchPane();
        void ShowStore();
        void Check(long captionInstance);
        bool QuoteTemplate { get; }
    }
}
