namespace Seldevel.Alerts
{
    /// <summary>
    /// Raised when an action writes a message to its alert's event log.
    /// </summary>
    public delegate void AlertLogEventActionEventHandler(Alert alert, AlertAction action, string message);
}
