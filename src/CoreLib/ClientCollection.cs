/*
 * Declares a disposable contract of operations keyed mostly by strings and long values. Two of its
 * methods report DateTime values through out parameters, and one returns a ContextEditor together
 * with an int out value. A CancellationToken-taking method lets callers stop whatever work it
 * performs.
 */
using System;
using System.Threading;
using Seldevel.Common;
using MagHubShared;
using Seldevel.Controller;
using Seldevel.Persistence;

namespace CoreLib
{
    public interface ClientCollection : IDisposable
    {
        void NavigateCondition(string captionInstance, DateTimeRange uriPosition);
        string UpdateOutline(string captionInstance);
        void AllocateSolution(long captionInstance);
        void RegisterPackage(bool captionInstance);
        void ExtractTemplate(out DateTime captionInstance, long uriPosition, string variableHeader);
        /// <summary>
        /// Returns a bool alongside two out DateTime values, which implementations must assign on
        /// every return path.
        /// </summary>
        bool CloneFile(out DateTime captionInstance, out DateTime uriPosition, string variableHeader, long childUserData);
        ContextEditor PrintAddin(OptionsTable captionInstance, long uriPosition, DateTime variableHeader, out int childUserData);
        long RegisterTextFile(string captionInstance, long uriPosition);
        /// <summary>
        /// Both flags default to false, so a caller passing only the string gets false for each.
        /// </summary>
        void CleanComponent(string captionInstance, bool uriPosition = false, bool variableHeader = false);
        void CloseDialog(CancellationToken captionInstance);
    }
}
