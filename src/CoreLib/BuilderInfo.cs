namespace CoreLib
{
    internal sealed class BuilderInfo
    {
        /// <summary>
        /// Throws InvalidCastException unless the object is a ToolbarList; null passes.
        /// </summary>
        internal static ToolbarList NavigateCondition(object captionInstance)
        {

            return (ToolbarList)captionInstance;
        }
    }
}
