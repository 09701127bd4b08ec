/*
 * Declares a delegate that receives a row count, the updated rows keyed by int, a float latency
 * and a flag.
 */
using System.Collections.Generic;

namespace CoreLib
{
    public delegate void ActionList(int totalRowCount, Dictionary<int, RegistryResolver> updatedRows, float maxRouteLatency, bool zeroSamples);
}
