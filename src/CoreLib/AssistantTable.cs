namespace CoreLib
{
    internal sealed class AssistantTable
    {
        /// <summary>
        /// Always returns the handle of NetworkEventArgs; it takes no input.
        /// </summary>
        internal static System.RuntimeTypeHandle NavigateCondition()
        {

            return typeof(NetworkEventArgs).TypeHandle;
        }
    }
}
