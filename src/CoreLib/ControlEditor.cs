/*
 * Holds one internal static CloudServerSettings field, shared within the assembly.
 */
using Seldevel.Settings.Server;

namespace CoreLib
{
    internal sealed class ControlEditor
    {
        internal static CloudServerSettings captionInstance;
    }
}
