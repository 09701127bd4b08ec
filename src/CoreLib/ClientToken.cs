/*
 * Declares a delegate for handlers that receive one IProgressChangedEventArgs value.
 */
using Seldevel.Model;

namespace CoreLib
{
    public delegate void ClientToken(IProgressChangedEventArgs args);
}
