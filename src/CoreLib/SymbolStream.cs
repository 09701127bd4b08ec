namespace CoreLib
{
    internal sealed class SymbolStream
    {
        /// <summary>
        /// Throws InvalidCastException unless the object is a HostNameResolvedHandler; null passes.
        /// </summary>
        internal static HostNameResolvedHandler NavigateCondition(object captionInstance)
        {
            return (HostNameResolvedHandler)captionInstance;
        }
    }
}
