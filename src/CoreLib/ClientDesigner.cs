namespace CoreLib
{
    internal sealed class ClientDesigner
    {
        /// <summary>
        /// Throws unless the object is exactly Action of DirectoryHelper; null passes.
        /// </summary>
        internal static System.Action<DirectoryHelper> NavigateCondition(object captionInstance)
        {

            return (System.Action<DirectoryHelper>)captionInstance;
        }
    }
}
