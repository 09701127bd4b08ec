namespace CoreLib
{
    internal sealed class DiskStream
    {
        internal static ExceptionBundleHandler NavigateCondition(object captionInstance)
        {

            // Throws InvalidCastException unless the object is a ExceptionBundleHandler; null passes.
            return (ExceptionBundleHandler)captionInstance;
        }
    }
}
