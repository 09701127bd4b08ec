using Remoting;

namespace CoreLib
{
    internal sealed class ConnectionQueue
    {
        /// <summary>
        /// Returns null when the object is a different exception type.
        /// </summary>
        internal static ServiceNotFoundException NavigateCondition(object captionInstance)
        {

            return captionInstance as ServiceNotFoundException;
        }
    }
}
