using System;
using CoreLib;

namespace Seldevel.Model
{
    /// <summary>
    /// A host's name or alias was resolved or changed.
    /// </summary>
    public interface IHostNameResolutionArgs
    {
        string CollectorID { get; set; }
        int HostID { get; set; }
        string AliasName { get; set; }
        string HostName { get; set; }
    }

    /// <summary>
    /// Events of one host of a collector: its hop results and name changes.
    /// </summary>
    public interface IHostEvents
    {
        event GroupScope TraceHop;
        event HostNameResolvedHandler HostNameChanged;
        int HostID { get; set; }
        string ContractID { get; set; }
    }

    /// <summary>
    /// A comment placed on a session's time line.
    /// </summary>
    public interface IComment
    {
        int DbID { get; set; }
        long CommentID { get; set; }
        DateTime Date { get; set; }
        string Contents { get; set; }
        long UpdateNumber { get; set; }
        bool Deleted { get; set; }
    }
}
