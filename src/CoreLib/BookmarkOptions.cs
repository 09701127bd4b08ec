namespace CoreLib
{
    internal sealed class BookmarkOptions
    {
        /// <summary>
        /// Delegate types must match exactly; a compatible signature still throws
        /// InvalidCastException.
        /// </summary>
        internal static System.Action<MagHubShared.SessionSyncState.SentinelSessionSyncState[]> NavigateCondition(object captionInstance)
        {

            return (System.Action<MagHubShared.SessionSyncState.SentinelSessionSyncState[]>)captionInstance;
        }
    }
}
