/*
 * Declares a delegate for handlers that receive one ISettingsChangedEventArgs value.
 */
using Seldevel.Model;

namespace CoreLib
{
    public delegate void IconTable(ISettingsChangedEventArgs args);
}
