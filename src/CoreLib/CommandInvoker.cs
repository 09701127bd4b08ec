/*
 * Holds one internal static ControlHtmlElement field, shared within the assembly.
 */
using Seldevel.ScriptedDOMPage;

namespace CoreLib
{
    internal sealed class CommandInvoker
    {
        internal static ControlHtmlElement captionInstance;
    }
}
