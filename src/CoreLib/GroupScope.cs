/*
 * Declares a delegate for handlers that receive one ITraceEventArgs value.
 */
using Seldevel.Model;

namespace CoreLib
{
    public delegate void GroupScope(ITraceEventArgs args);
}
