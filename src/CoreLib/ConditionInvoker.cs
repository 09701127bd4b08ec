namespace CoreLib
{
    internal sealed class ConditionInvoker
    {
        /// <summary>
        /// Throws InvalidCastException on a wrong type; null is returned unchanged.
        /// </summary>
        internal static DirectoryLayout NavigateCondition(object captionInstance)
        {

            return (DirectoryLayout)captionInstance;
        }
    }
}
