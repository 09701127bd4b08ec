/*
 * A custom exception type whose constructors pass an optional message and inner exception to
 * Exception.
 */
using System;

namespace CoreLib
{
    public class PaneDesigner : Exception
    {
        public PaneDesigner()
        {
        }
        
        public PaneDesigner(string captionInstance) : base(captionInstance)
        {
        }

        /// <summary>
        /// The second argument is kept as InnerException.
        /// </summary>
        public PaneDesigner(string captionInstance, Exception uriPosition) : base(captionInstance, uriPosition)
        {
        }
    }
}
