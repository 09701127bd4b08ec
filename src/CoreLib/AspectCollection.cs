namespace CoreLib
{
    internal sealed class AspectCollection
    {
        /// <summary>
        /// Null arguments become empty text; three nulls give an empty string.
        /// </summary>
        internal static string NavigateCondition(object captionInstance, object uriPosition, object variableHeader)
        {

            return string.Concat(captionInstance, uriPosition, variableHeader);
        }
    }
}
