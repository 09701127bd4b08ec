using System.Collections.Generic;

namespace CoreLib
{
    internal sealed class ProjectToken
    {
        /// <summary>
        /// No hosts to keep apart: the host lookup may return any known host with the address.
        /// </summary>
        internal static List<ReferenceContext> captionInstance;
    }
}
