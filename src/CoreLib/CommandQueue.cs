namespace CoreLib
{
    internal sealed class CommandQueue
    {
        /// <summary>
        /// Always returns the handle of nint, the native-sized integer.
        /// </summary>
        internal static System.RuntimeTypeHandle NavigateCondition()
        {

            return typeof(nint).TypeHandle;
        }
    }
}
