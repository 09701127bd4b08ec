/*
 * Declares a delegate for handlers that receive one ITraceIntervalChangedArgs value.
 */
using Seldevel.Controller;

namespace CoreLib
{
    public delegate void MemoryTree(ITraceIntervalChangedArgs interval);
}
