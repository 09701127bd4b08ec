namespace CoreLib
{
    internal sealed class DiskSerializer
    {
        internal static bool NavigateCondition(System.Version captionInstance, System.Version uriPosition)
        {

            // Version equality compares components; both null gives true.
            return captionInstance == uriPosition;
        }
    }
}
