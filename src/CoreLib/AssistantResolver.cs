/*
 * Defines three int-backed named values, numbered 0, 1 and 2.
 */
namespace CoreLib
{
    public enum AssistantResolver : int
    {
        captionInstance = 0,
        uriPosition = 1,
        variableHeader = 2
    }
}
