namespace CoreLib
{
    internal sealed class DeploymentContext
    {
        /// <summary>
        /// Throws InvalidCastException unless the object is a ViewInvoker; null passes.
        /// </summary>
        internal static ViewInvoker NavigateCondition(object captionInstance)
        {

            return (ViewInvoker)captionInstance;
        }
    }
}
