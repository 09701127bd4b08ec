namespace CoreLib
{
    internal sealed class ConfigManager
    {
        /// <summary>
        /// Null values become empty text; for example, null and "a" give "a".
        /// </summary>
        internal static string NavigateCondition(object captionInstance, object uriPosition)
        {

            return string.Concat(captionInstance, uriPosition);
        }
    }
}
