namespace CoreLib
{
    internal sealed class DirectoryEventArgs
    {
        /// <summary>
        /// Sets the referenced time to DateTime.MinValue, the default DateTime value.
        /// </summary>
        internal static void NavigateCondition(ref System.DateTime captionInstance)
        {

            captionInstance = default;
        }
    }
}
