using System.Dynamic;

namespace CoreLib
{
    internal sealed class DirectoryAttribute
    {
        /// <summary>
        /// Always returns the ExpandoObject handle, used for dynamic objects.
        /// </summary>
        internal static System.RuntimeTypeHandle NavigateCondition()
        {

            return typeof(ExpandoObject).TypeHandle;
        }
    }
}
