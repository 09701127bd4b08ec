/*
 * Declares a delegate for handlers that receive one ICollectorStatusEventArgs value.
 */
using Seldevel.Controller;

namespace CoreLib
{
    public delegate void MenuItemConverter(ICollectorStatusEventArgs status);
}
