namespace CoreLib
{
    internal sealed class DeviceStack
    {
        /// <summary>
        /// Throws InvalidCastException unless the object is a MagnetoSentinelOnlineStatusChangedHandler; null passes.
        /// </summary>
        internal static MagnetoSentinelOnlineStatusChangedHandler NavigateCondition(object captionInstance)
        {

            return (MagnetoSentinelOnlineStatusChangedHandler)captionInstance;
        }
    }
}
