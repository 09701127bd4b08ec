namespace CoreLib
{
    internal sealed class DiskStream
    {
        internal static RegistrySite NavigateCondition(object captionInstance)
        {

            // Throws InvalidCastException unless the object is a RegistrySite; null passes.
            return (RegistrySite)captionInstance;
        }
    }
}
