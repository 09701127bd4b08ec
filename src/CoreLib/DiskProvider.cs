using Jint.Native;

namespace CoreLib
{
    internal sealed class DiskProvider
    {
        internal static System.RuntimeTypeHandle NavigateCondition()
        {

            // Always returns the handle of Jint's JsValue type, with no input.
            return typeof(JsValue).TypeHandle;
        }
    }
}
