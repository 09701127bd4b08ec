using Seldevel.Model;

namespace CoreLib
{
    internal sealed class TextFileStack
    {
        /// <summary>
        /// Throws InvalidCastException unless the bucket is a DeviceAttribute; null passes.
        /// </summary>
        internal static DeviceAttribute NavigateCondition(IDataPointBucket captionInstance)
        {
            return (DeviceAttribute)captionInstance;
        }
    }
}
