/*
 * Declares a delegate for handlers that receive one ISessionPersistenceModeChangedEventArgs value.
 */
using Seldevel.Controller;

namespace CoreLib
{
    public delegate void DriveLayout(ISessionPersistenceModeChangedEventArgs args);
}
