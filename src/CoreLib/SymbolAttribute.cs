namespace CoreLib
{
    internal sealed class SymbolAttribute
    {
        internal static object captionInstance;
    }
}
