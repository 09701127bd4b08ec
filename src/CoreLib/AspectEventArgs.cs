/*
 * Declares a delegate for handlers that receive one IMaghubBetaMessageReceivedArgs value.
 */
using Seldevel.Controller;

namespace CoreLib
{
    public delegate void AspectEventArgs(IMaghubBetaMessageReceivedArgs args);
}
