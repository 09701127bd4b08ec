namespace CoreLib
{
    internal sealed class DiskEditor
    {
        internal static System.RuntimeTypeHandle NavigateCondition()
        {

            // Always returns the handle of object, the root of all types.
            return typeof(object).TypeHandle;
        }
    }
}
