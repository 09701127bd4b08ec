/*
 * Declares a delegate that receives an Exception and a collector ID string.
 */
using System;

namespace CoreLib
{
    public delegate void MemoryTable(Exception exception, string collectorID);
}
