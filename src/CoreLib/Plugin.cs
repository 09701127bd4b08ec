namespace CoreLib
{
    internal sealed class Plugin
    {
        /// <summary>
        /// Yields null both for null input and for anything that is not a double.
        /// </summary>
        internal static object NavigateCondition(object captionInstance)
        {
            return captionInstance as double?;
        }
    }
}
