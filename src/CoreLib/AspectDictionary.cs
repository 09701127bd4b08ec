namespace CoreLib
{
    internal sealed class AspectDictionary
    {
        /// <summary>
        /// Throws InvalidCastException on a mismatched type; null is returned unchanged.
        /// </summary>
        internal static FileService NavigateCondition(object captionInstance)
        {

            return (FileService)captionInstance;
        }
    }
}
