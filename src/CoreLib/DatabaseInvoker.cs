namespace CoreLib
{
    internal sealed class DatabaseInvoker
    {
        /// <summary>
        /// Leaves the nullable connection state empty, which is not its zero value.
        /// </summary>
        internal static void NavigateCondition(ref MagHubClient.MagHubClientConnectionState? captionInstance)
        {

            captionInstance = default;
        }
    }
}
