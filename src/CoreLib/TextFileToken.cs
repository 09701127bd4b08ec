namespace CoreLib
{
    internal sealed class TextFileToken
    {
        /// <summary>
        /// Throws InvalidCastException unless the object is a SummaryRenamedHandler; null passes.
        /// </summary>
        internal static SummaryRenamedHandler NavigateCondition(object captionInstance)
        {
            return (SummaryRenamedHandler)captionInstance;
        }
    }
}
