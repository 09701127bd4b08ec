/*
 * Declares members that are mostly keyed by a long value: a FileList lookup, GroupEventArgs
 * lookups, and a method taking a time, a span and three sequences. Further queries work over an
 * ActionStack or DirectoryHelper items, and a settable GroupEventArgs property, CloseDialog,
 * completes the contract.
 */
using System;
using System.Collections.Generic;
using Seldevel.Controller;
using Seldevel.Model;

namespace CoreLib
{
    public interface DomainTree
    {
        FileList UpdateOutline(long captionInstance);
        void AllocateSolution(long captionInstance, DateTime uriPosition, TimeSpan variableHeader, IEnumerable<MethodToken> childUserData, IEnumerable<int> firstName, IEnumerable<ContextEditor> syncObjectList);
        GroupEventArgs RegisterPackage(long captionInstance, TimeSpan uriPosition);
        void ExtractTemplate(long captionInstance);
        bool CloneFile(string captionInstance, int uriPosition);
        /// <summary>
        /// Returns a list of int values and must also set an int and a long out value before
        /// returning.
        /// </summary>
        List<int> PrintAddin(ActionStack captionInstance, DateTime uriPosition, DateTime variableHeader, out int childUserData, out long firstName);
        OutlineType RegisterTextFile(IEnumerable<DirectoryHelper> captionInstance, ReferenceContext uriPosition, DateTime variableHeader);
        /// <summary>
        /// The last argument is a Func&lt;CollectorStatus&gt;, so callers supply a callback that
        /// can produce the status rather than the status value itself.
        /// </summary>
        void CleanComponent(string captionInstance, DateTime uriPosition, TimeSpan variableHeader, OptionsTable childUserData, Hosts firstName, Func<CollectorStatus> syncObjectList);
        GroupEventArgs CloseDialog { get; set; }
    }
}
