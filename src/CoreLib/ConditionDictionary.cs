namespace CoreLib
{
    internal sealed class ConditionDictionary
    {
        /// <summary>
        /// Ordinal value comparison; two nulls are equal, null versus empty is not.
        /// </summary>
        internal static bool NavigateCondition(string captionInstance, string uriPosition)
        {

            return captionInstance == uriPosition;
        }
    }
}
