namespace CoreLib
{
    internal sealed class BookmarkLoader
    {
        /// <summary>
        /// Cast throws on other delegate signatures; null comes back as null.
        /// </summary>
        internal static System.Action<EditorLoader[]> NavigateCondition(object captionInstance)
        {

            return (System.Action<EditorLoader[]>)captionInstance;
        }
    }
}
