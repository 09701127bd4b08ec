namespace CoreLib
{
    internal sealed class BitmapEventArgs
    {
        /// <summary>
        /// Throws InvalidCastException on a wrong type; null passes through unchanged.
        /// </summary>
        internal static MethodManager NavigateCondition(object captionInstance)
        {

            return (MethodManager)captionInstance;
        }
    }
}
