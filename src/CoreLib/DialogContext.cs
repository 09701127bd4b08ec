namespace CoreLib
{
    internal sealed class DialogContext
    {
        /// <summary>
        /// Always returns the handle of float, the same on every call.
        /// </summary>
        internal static System.RuntimeTypeHandle NavigateCondition()
        {

            return typeof(float).TypeHandle;
        }
    }
}
