namespace CoreLib
{
    internal sealed class NetworkLayout
    {
        internal static IComment captionInstance;
    }
}
