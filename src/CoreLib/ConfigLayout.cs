using System;

namespace CoreLib
{
    internal sealed class ConfigLayout
    {
        /// <summary>
        /// Always returns the Process type handle, the same on every call.
        /// </summary>
        internal static RuntimeTypeHandle NavigateCondition()
        {

            return typeof(System.Diagnostics.Process).TypeHandle;
        }
    }
}
