namespace CoreLib
{
    internal sealed class ComponentQueue
    {
        /// <summary>
        /// Throws InvalidCastException unless the object is a ReferenceContext; null passes.
        /// </summary>
        internal static ReferenceContext NavigateCondition(object captionInstance)
        {

            return (ReferenceContext)captionInstance;
        }
    }
}
