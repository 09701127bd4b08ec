namespace CoreLib
{
    internal sealed class CommandSerializer
    {
        /// <summary>
        /// Returns null when the object is not a ViewEventArgs instance.
        /// </summary>
        internal static ViewEventArgs NavigateCondition(object captionInstance)
        {

            return captionInstance as ViewEventArgs;
        }
    }
}
