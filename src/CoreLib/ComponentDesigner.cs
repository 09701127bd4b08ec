namespace CoreLib
{
    internal sealed class ComponentDesigner
    {
        /// <summary>
        /// Throws InvalidCastException on a wrong type; null is returned unchanged.
        /// </summary>
        internal static QueueManager NavigateCondition(object captionInstance)
        {

            return (QueueManager)captionInstance;
        }
    }
}
