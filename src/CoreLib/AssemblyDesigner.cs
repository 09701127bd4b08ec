/*
 * Declares a delegate for handlers that receive one IFinalHopOnlyChangedArgs value.
 */
using Seldevel.Controller;

namespace CoreLib
{
    public delegate void AssemblyDesigner(IFinalHopOnlyChangedArgs finalHopOnly);
}
