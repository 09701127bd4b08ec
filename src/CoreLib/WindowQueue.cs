/*
 * Turns a string into a JToken by wrapping it as a string value without parsing it, so the text
 * [1] stays a string token.
 */
using Newtonsoft.Json.Linq;

namespace CoreLib
{
    internal sealed class WindowQueue
    {
        internal static JToken NavigateCondition(string captionInstance)
        {
            JToken document;

            document = (JToken)captionInstance;
            return document;
        }
    }
}
