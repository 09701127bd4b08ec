namespace CoreLib
{
    internal sealed class DirectoryInvoker
    {
        /// <summary>
        /// Throws unless the object is exactly Action of ViewInvoker; null passes.
        /// </summary>
        internal static System.Action<ViewInvoker> NavigateCondition(object captionInstance)
        {

            return (System.Action<ViewInvoker>)captionInstance;
        }
    }
}
