namespace CoreLib
{
    internal sealed class ControlType
    {
        /// <summary>
        /// The default segment has a null array and count 0.
        /// </summary>
        internal static void NavigateCondition(ref System.ArraySegment<DirectoryHelper> captionInstance)
        {

            captionInstance = default;
        }
    }
}
