namespace CoreLib
{
    internal sealed class BitmapSerializer
    {
        /// <summary>
        /// Throws InvalidCastException unless the object is a MethodService; null passes.
        /// </summary>
        internal static MethodService NavigateCondition(object captionInstance)
        {

            return (MethodService)captionInstance;
        }
    }
}
