namespace CoreLib
{
    internal sealed class ActivityToken
    {
        /// <summary>
        /// Returns null when the object is null or not a MethodInfo.
        /// </summary>
        internal static System.Reflection.MethodInfo NavigateCondition(object captionInstance)
        {

            return captionInstance as System.Reflection.MethodInfo;
        }
    }
}
