namespace CoreLib
{
    internal sealed class ToolboxService
    {
        /// <summary>
        /// Compares ticks only; Kind is ignored, so local and UTC can match.
        /// </summary>
        internal static bool NavigateCondition(System.DateTime captionInstance, System.DateTime uriPosition)
        {
            return captionInstance == uriPosition;
        }
    }
}
