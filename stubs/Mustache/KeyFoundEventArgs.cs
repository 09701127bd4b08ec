// Replaces mustache-sharp's KeyFoundEventArgs (Mustache namespace).
using System;

namespace Mustache
{
    /// <summary>
    /// Carries a value about to be written into a rendered template.
    /// </summary>
    public sealed class KeyFoundEventArgs : EventArgs
    {
        internal KeyFoundEventArgs(object substitute)
        {
            Substitute = substitute;
        }

        /// <summary>
        /// The value to write; a handler may replace it.
        /// </summary>
        public object Substitute { get; set; }
    }
}
