namespace CoreLib
{
    internal sealed class ConnectionInvoker
    {
        /// <summary>
        /// Returns null instead of throwing when the object is another type.
        /// </summary>
        internal static WindowTable NavigateCondition(object captionInstance)
        {

            return captionInstance as WindowTable;
        }
    }
}
