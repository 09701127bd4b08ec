/*
 * Declares a delegate for handlers that receive an Alert and an AlertAction.
 */
using Seldevel.Alerts;

namespace CoreLib
{
    public delegate void ControlScope(Alert alert, AlertAction action);
}
