namespace CoreLib
{
    internal sealed class DeploymentLayout
    {
        /// <summary>
        /// Always returns the handle of uint; the method has no input.
        /// </summary>
        internal static System.RuntimeTypeHandle NavigateCondition()
        {

            return typeof(uint).TypeHandle;
        }
    }
}
