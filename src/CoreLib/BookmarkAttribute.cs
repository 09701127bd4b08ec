namespace CoreLib
{
    internal sealed class BookmarkAttribute
    {
        /// <summary>
        /// Always the TimeSpan type handle, fixed at compile time for callers.
        /// </summary>
        internal static System.RuntimeTypeHandle NavigateCondition()
        {

            return typeof(System.TimeSpan).TypeHandle;
        }
    }
}
