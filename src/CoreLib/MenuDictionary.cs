/*
 * Holds one internal static StubEditor field, shared within this assembly.
 */
namespace CoreLib
{
    internal sealed class MenuDictionary
    {
        internal static StubEditor captionInstance;
    }
}
