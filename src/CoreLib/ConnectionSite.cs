namespace CoreLib
{
    internal sealed class ConnectionSite
    {
        /// <summary>
        /// Always returns the handle of double; no argument affects the result.
        /// </summary>
        internal static System.RuntimeTypeHandle NavigateCondition()
        {

            return typeof(double).TypeHandle;
        }
    }
}
