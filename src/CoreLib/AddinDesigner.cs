namespace CoreLib
{
    internal sealed class AddinDesigner
    {
        /// <summary>
        /// Throws InvalidCastException on a wrong type; null passes through unchanged.
        /// </summary>
        internal static EditorResolver NavigateCondition(object captionInstance)
        {

            return (EditorResolver)captionInstance;
        }
    }
}
