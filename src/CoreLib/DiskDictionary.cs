using Jint.Native;

namespace CoreLib
{
    internal sealed class DiskDictionary
    {
        internal static JsValue[] NavigateCondition(int captionInstance)
        {

            // Slots start as C# null, not a JavaScript value; zero gives empty.
            return new JsValue[captionInstance];
        }
    }
}
