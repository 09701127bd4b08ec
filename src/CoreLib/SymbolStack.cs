namespace CoreLib
{
    internal sealed class SymbolStack
    {
        /// <summary>
        /// Shared default platform value, read by MenuItemLayout.
        /// </summary>
        internal static Pp2Platform captionInstance;
    }
}
