namespace CoreLib
{
    internal sealed class DirectoryContext
    {
        internal static System.Collections.IEnumerable NavigateCondition(object captionInstance)
        {

            // Any IEnumerable passes, strings included; null is returned unchanged.
            return (System.Collections.IEnumerable)captionInstance;
        }
    }
}
