/*
 * Declares a delegate for handlers that receive a single session ID string.
 */
namespace CoreLib
{
    public delegate void AddinTree(string sessionID);
}
