namespace CoreLib
{
    internal sealed class AssistantList
    {
        /// <summary>
        /// Resets the caller's awaiter to default, releasing its task reference.
        /// </summary>
        internal static void NavigateCondition(ref System.Runtime.CompilerServices.TaskAwaiter<MagHubShared.Data_Transfer_Objects.SentinelInfo> captionInstance)
        {

            captionInstance = default;
        }
    }
}
