namespace CoreLib
{
    internal sealed class DeploymentToken
    {
        /// <summary>
        /// Ordinal value comparison; null versus empty string counts as different.
        /// </summary>
        internal static bool NavigateCondition(string captionInstance, string uriPosition)
        {

            return captionInstance != uriPosition;
        }
    }
}
