namespace CoreLib
{
    internal sealed class BookmarkEditor
    {
        /// <summary>
        /// Throws unless the object is exactly Action of string and bool.
        /// </summary>
        internal static System.Action<string, bool> NavigateCondition(object captionInstance)
        {

            return (System.Action<string, bool>)captionInstance;
        }
    }
}
