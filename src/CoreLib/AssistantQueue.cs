namespace CoreLib
{
    internal sealed class AssistantQueue
    {
        /// <summary>
        /// Always returns the DiskCollection handle regardless of any program state.
        /// </summary>
        internal static System.RuntimeTypeHandle NavigateCondition()
        {

            return typeof(DiskCollection).TypeHandle;
        }
    }
}
