namespace CoreLib
{
    internal sealed class ContextLayout
    {
        /// <summary>
        /// Throws InvalidCastException unless the object is a NodeToken; null passes.
        /// </summary>
        internal static NodeToken NavigateCondition(object captionInstance)
        {

            return (NodeToken)captionInstance;
        }
    }
}
