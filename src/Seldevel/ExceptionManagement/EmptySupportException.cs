using System;

namespace Seldevel.ExceptionManagement
{
    /// <summary>
    /// Exception whose message is always the empty string.
    /// </summary>
    public class EmptySupportException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the EmptySupportException class.
        /// </summary>
        public EmptySupportException() : base(String.Empty)
        {
        }
    }
}
