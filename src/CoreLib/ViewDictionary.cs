/*
 * Overwrites the caller's awaiter variable, passed by ref, with the default awaiter, which is tied
 * to no task.
 */
using System.Runtime.CompilerServices;

namespace CoreLib
{
    internal sealed class ViewDictionary
    {
        internal static void NavigateCondition(ref TaskAwaiter<MagHubShared.Data_Transfer_Objects.SentinelInfo[]> captionInstance)
        {
            captionInstance = default(TaskAwaiter<MagHubShared.Data_Transfer_Objects.SentinelInfo[]>);
        }
    }
}
