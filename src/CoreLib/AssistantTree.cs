namespace CoreLib
{
    internal sealed class AssistantTree
    {
        /// <summary>
        /// Always returns the handle of int, the same each call.
        /// </summary>
        internal static System.RuntimeTypeHandle NavigateCondition()
        {

            return typeof(int).TypeHandle;
        }
    }
}
