namespace CoreLib
{
    internal sealed class BookmarkSet
    {
        /// <summary>
        /// Throws NullReferenceException on a null array; an empty array gives 0.
        /// </summary>
        internal static int NavigateCondition(ControlService.PluginTree[] captionInstance)
        {

            return captionInstance.Length;
        }
    }
}
