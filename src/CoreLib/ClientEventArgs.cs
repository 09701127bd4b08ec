/*
 * Declares a delegate for handlers that receive a single message string.
 */
namespace CoreLib
{
    public delegate void ClientEventArgs(string message);
}
