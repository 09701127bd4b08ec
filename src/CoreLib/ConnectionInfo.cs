namespace CoreLib
{
    internal sealed class ConnectionInfo
    {
        /// <summary>
        /// Throws unless the object is exactly EventHandler of ushort; null passes.
        /// </summary>
        internal static System.EventHandler<ushort> NavigateCondition(object captionInstance)
        {

            return (System.EventHandler<ushort>)captionInstance;
        }
    }
}
