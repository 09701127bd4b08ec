namespace CoreLib
{
    internal sealed class DeploymentStack
    {
        /// <summary>
        /// Throws InvalidCastException unless the object is an AssemblyDesigner; null passes.
        /// </summary>
        internal static AssemblyDesigner NavigateCondition(object captionInstance)
        {

            return (AssemblyDesigner)captionInstance;
        }
    }
}
