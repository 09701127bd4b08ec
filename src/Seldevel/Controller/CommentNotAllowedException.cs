using System;

namespace Seldevel.Controller
{
    /// <summary>
    /// Thrown when a collector refuses a comment change; the reason may be carried as the inner
    /// exception.
    /// </summary>
    public class CommentNotAllowedException : Exception
    {
        public CommentNotAllowedException(string message) : base(message)
        {
        }

        public CommentNotAllowedException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
