namespace CoreLib
{
    internal sealed class CommandAttribute
    {
        /// <summary>
        /// Resets the caller's variable through the ref to its default value.
        /// </summary>
        internal static void NavigateCondition(ref BookmarkEventArgs captionInstance)
        {

            captionInstance = default;
        }
    }
}
