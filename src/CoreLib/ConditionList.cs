namespace CoreLib
{
    internal sealed class ConditionList
    {
        /// <summary>
        /// Strict comparison, so equal values give false, for example 5 and 5.
        /// </summary>
        internal static bool NavigateCondition(decimal captionInstance, decimal uriPosition)
        {

            return captionInstance > uriPosition;
        }
    }
}
