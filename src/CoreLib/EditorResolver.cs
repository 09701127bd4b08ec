/*
 * Declares a delegate for handlers that receive one IClientAlertActionEventArgs value.
 */
using Seldevel.Alerts;

namespace CoreLib
{
    public delegate void EditorResolver(IClientAlertActionEventArgs args);
}
