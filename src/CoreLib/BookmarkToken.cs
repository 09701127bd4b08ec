namespace CoreLib
{
    internal sealed class BookmarkToken
    {
        /// <summary>
        /// Throws on any other delegate type; a null input returns null.
        /// </summary>
        internal static System.Action<MenuItemDesigner> NavigateCondition(object captionInstance)
        {

            return (System.Action<MenuItemDesigner>)captionInstance;
        }
    }
}
