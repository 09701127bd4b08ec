namespace CoreLib
{
    internal sealed class ContextLayout
    {
        /// <summary>
        /// Throws InvalidCastException unless the object is a SentinelOfflineNotificationHandler; null passes.
        /// </summary>
        internal static SentinelOfflineNotificationHandler NavigateCondition(object captionInstance)
        {

            return (SentinelOfflineNotificationHandler)captionInstance;
        }
    }
}
