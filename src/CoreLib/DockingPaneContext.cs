namespace CoreLib
{
    internal sealed class DockingPaneContext
    {
        internal static bool NavigateCondition(System.DateTime captionInstance, System.DateTime uriPosition)
        {

            // Compares ticks only and ignores Kind; equal values give false.
            return captionInstance < uriPosition;
        }
    }
}
