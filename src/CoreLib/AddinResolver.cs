namespace CoreLib
{
    internal sealed class AddinResolver
    {
        /// <summary>
        /// Throws InvalidCastException on other stream types; null is returned as null.
        /// </summary>
        internal static System.IO.MemoryStream NavigateCondition(object captionInstance)
        {

            return (System.IO.MemoryStream)captionInstance;
        }
    }
}
