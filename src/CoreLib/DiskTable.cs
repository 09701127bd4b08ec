namespace CoreLib
{
    internal sealed class DiskTable
    {
        internal static DiskContext NavigateCondition(object captionInstance)
        {

            // Throws InvalidCastException unless the object is a DiskContext; null passes.
            return (DiskContext)captionInstance;
        }
    }
}
