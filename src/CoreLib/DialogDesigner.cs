namespace CoreLib
{
    internal sealed class DialogDesigner
    {
        /// <summary>
        /// Throws unless the object is exactly Action of ContextToken; null passes.
        /// </summary>
        internal static System.Action<ContextToken> NavigateCondition(object captionInstance)
        {

            return (System.Action<ContextToken>)captionInstance;
        }
    }
}
