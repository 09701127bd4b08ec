namespace CoreLib
{
    internal sealed class AddinResolver
    {
        /// <summary>
        /// Throws InvalidCastException unless the object is a MemoryStream (the configuration-changed delegate); null passes.
        /// </summary>
        internal static MemoryStream NavigateCondition(object captionInstance)
        {

            return (MemoryStream)captionInstance;
        }
    }
}
