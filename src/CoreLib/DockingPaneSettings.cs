/*
 * Declares a delegate for handlers that receive one IMagnetoClientConnectionChangedArgs value.
 */
using Seldevel.Controller;

namespace CoreLib
{
    public delegate void DockingPaneSettings(IMagnetoClientConnectionChangedArgs args);
}
