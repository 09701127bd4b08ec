namespace CoreLib
{
    internal sealed class ConditionLoader
    {
        /// <summary>
        /// Uses MethodBase's equality operator; both null compares equal and gives true.
        /// </summary>
        internal static bool NavigateCondition(System.Reflection.MethodBase captionInstance, System.Reflection.MethodBase uriPosition)
        {

            return captionInstance == uriPosition;
        }
    }
}
