namespace CoreLib
{
    internal sealed class DirectoryStack
    {
        /// <summary>
        /// Always returns the handle of short; no argument affects it.
        /// </summary>
        internal static System.RuntimeTypeHandle NavigateCondition()
        {

            return typeof(short).TypeHandle;
        }
    }
}
