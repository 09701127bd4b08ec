namespace CoreLib
{
    internal sealed class DiskOptions
    {
        internal static BuilderToken NavigateCondition(object captionInstance)
        {

            // Throws InvalidCastException unless the object is a BuilderToken; null passes.
            return (BuilderToken)captionInstance;
        }
    }
}
