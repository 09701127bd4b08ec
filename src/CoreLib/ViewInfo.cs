namespace CoreLib
{
    internal sealed class ViewInfo
    {
        internal static MethodManager captionInstance;
    }
}
