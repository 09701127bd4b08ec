using Jint.Native;

namespace CoreLib
{
    internal sealed class TemplateSite
    {
        internal static JsValue captionInstance;
    }
}
