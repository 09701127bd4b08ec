namespace CoreLib
{
    internal sealed class ResourceEditor
    {
        /// <summary>
        /// Returns null when the object is not the graph column (EditorStack).
        /// </summary>
        internal static EditorStack NavigateCondition(object captionInstance)
        {

            return captionInstance as EditorStack;
        }
    }
}
