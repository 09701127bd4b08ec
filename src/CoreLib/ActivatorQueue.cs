/*
 * Declares a delegate that receives an Alert, an AlertAction and a message string.
 */
using Seldevel.Alerts;

namespace CoreLib
{
    public delegate void ActivatorQueue(Alert alert, AlertAction action, string message);
}
