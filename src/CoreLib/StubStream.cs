/*
 * An exception type that carries a message and, optionally, an inner exception.
 */
using System;

namespace CoreLib
{
    public class StubStream : Exception
    {
        public StubStream(string captionInstance) : base(captionInstance) { }
        /// <summary>
        /// The base constructor keeps uriPosition as InnerException.
        /// </summary>
        public StubStream(string captionInstance, Exception uriPosition) : base(captionInstance, uriPosition) { }
    }
}
