/*
 * Declares a delegate for handlers that receive only a sender object.
 */
namespace CoreLib
{
    public delegate void ActivatorConverter(object sender);
}
