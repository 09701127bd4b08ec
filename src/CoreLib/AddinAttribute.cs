namespace CoreLib
{
    internal sealed class AddinAttribute
    {
        /// <summary>
        /// Uses JsValue's inequality operator, so both null gives false.
        /// </summary>
        internal static bool NavigateCondition(Jint.Native.JsValue captionInstance, Jint.Native.JsValue uriPosition)
        {

            return captionInstance != uriPosition;
        }
    }
}
