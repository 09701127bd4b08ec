namespace CoreLib
{
    internal sealed class DeviceStack
    {
        /// <summary>
        /// Throws InvalidCastException unless the object is a PathHelper; null passes.
        /// </summary>
        internal static PathHelper NavigateCondition(object captionInstance)
        {

            return (PathHelper)captionInstance;
        }
    }
}
