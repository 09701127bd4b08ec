namespace CoreLib
{
    internal sealed class AspectTree
    {
        /// <summary>
        /// Throws InvalidCastException unless the object is an AddinTree; null passes.
        /// </summary>
        internal static AddinTree NavigateCondition(object captionInstance)
        {

            return (AddinTree)captionInstance;
        }
    }
}
