namespace CoreLib
{
    internal sealed class BuilderContext
    {
        /// <summary>
        /// Type equality: true only when both name the same runtime type.
        /// </summary>
        internal static bool NavigateCondition(System.Type captionInstance, System.Type uriPosition)
        {

            return captionInstance == uriPosition;
        }
    }
}
