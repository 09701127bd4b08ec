namespace CoreLib
{
    internal sealed class AddinSettings
    {
        /// <summary>
        /// Always the handle of decimal; no instance or argument needed.
        /// </summary>
        internal static System.RuntimeTypeHandle NavigateCondition()
        {

            return typeof(decimal).TypeHandle;
        }
    }
}
