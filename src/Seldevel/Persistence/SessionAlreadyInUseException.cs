/*
 * Exception type offering the three usual constructors: no arguments, a message, or a message with
 * an inner exception.
 */
using System;

namespace Seldevel.Persistence
{
    public class SessionAlreadyInUseException : Exception
    {
        public SessionAlreadyInUseException()
        {
        }

        public SessionAlreadyInUseException(string message) : base(message)
        {
        }

        public SessionAlreadyInUseException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
