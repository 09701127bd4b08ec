namespace CoreLib
{
    internal sealed class FileEditor
    {
        /// <summary>
        /// Yields null both for null input and for anything that is not a double.
        /// </summary>
        internal static double? NavigateCondition(object captionInstance)
        {
            return captionInstance as double?;
        }
    }
}
