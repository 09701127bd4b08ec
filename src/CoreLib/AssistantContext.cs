namespace CoreLib
{
    internal sealed class AssistantContext
    {
        /// <summary>
        /// Yields null for other exception types rather than throwing an error.
        /// </summary>
        internal static System.Reflection.TargetInvocationException NavigateCondition(object captionInstance)
        {

            return captionInstance as System.Reflection.TargetInvocationException;
        }
    }
}
