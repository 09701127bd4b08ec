using System;

namespace CoreLib
{
    internal sealed class ControlFactory
    {
        /// <summary>
        /// Always returns the base Exception handle, not that of any subclass.
        /// </summary>
        internal static RuntimeTypeHandle NavigateCondition()
        {

            return typeof(Exception).TypeHandle;
        }
    }
}
