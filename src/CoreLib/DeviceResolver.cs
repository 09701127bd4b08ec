namespace CoreLib
{
    internal sealed class DeviceResolver
    {
        /// <summary>
        /// Throws unless the object is exactly EventHandler of PathType; null passes.
        /// </summary>
        internal static System.EventHandler<PathType> NavigateCondition(object captionInstance)
        {

            return (System.EventHandler<PathType>)captionInstance;
        }
    }
}
