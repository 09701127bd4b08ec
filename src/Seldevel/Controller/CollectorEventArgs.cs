using System;
using System.Net;
using Seldevel.Model;

namespace Seldevel.Controller
{
    public interface ICollectorStatusEventArgs
    {
        string CollectorID { get; set; }
        CollectorAction Action { get; set; }
        CollectorStatus NewStatus { get; set; }
        bool FirstTimeStarted { get; set; }
    }

    public interface IConfigurationChangedArgs
    {
        string CollectorID { get; set; }
        string ConfigurationID { get; set; }
        string ConfigurationName { get; set; }
    }

    public interface ITraceIntervalChangedArgs
    {
        string CollectorID { get; set; }
        TimeSpan Interval { get; set; }
    }

    public interface IFinalHopOnlyChangedArgs
    {
        string CollectorID { get; set; }
        bool FinalHopOnly { get; set; }
    }

    public interface ITargetHostChangedArgs
    {
        string CollectorID { get; set; }
        int HostID { get; set; }
        IPAddress IPAddress { get; set; }
    }

    public interface IHostHasAlertChangedArgs
    {
        int HostID { get; set; }
        bool HasAlert { get; set; }
    }

    public interface ICommentChangeArgs
    {
        IComment Comment { get; set; }
        CommentAction Action { get; set; }
    }
}
