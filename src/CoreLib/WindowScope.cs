/*
 * Returns the runtime type handle of OutlineContext, obtained through typeof without needing any
 * instance of that type.
 */
using System;
using Seldevel.Alerts;

namespace CoreLib
{
    internal sealed class WindowScope
    {
        internal static RuntimeTypeHandle NavigateCondition()
        {
            RuntimeTypeHandle typeHandle;

            typeHandle = typeof(OutlineContext).TypeHandle;
            return typeHandle;
        }
    }
}
