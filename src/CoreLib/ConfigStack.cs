/*
 * Defines two int-backed named values, numbered 0 and 1.
 */
namespace CoreLib
{
    public enum ConfigStack : int
    {
        captionInstance = 0,
        uriPosition = 1
    }
}
