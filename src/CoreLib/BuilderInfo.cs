namespace CoreLib
{
    internal sealed class BuilderInfo
    {
        /// <summary>
        /// Throws InvalidCastException unless the object is a SentinelConnectionChangedHandler; null passes.
        /// </summary>
        internal static SentinelConnectionChangedHandler NavigateCondition(object captionInstance)
        {

            return (SentinelConnectionChangedHandler)captionInstance;
        }
    }
}
