/*
 * Defines two byte-backed named values, 0 and 1, each stored in one byte.
 */
namespace CoreLib
{
    public enum MemoryAttribute : byte
    {
        captionInstance = 0,
        uriPosition = 1
    }
}
