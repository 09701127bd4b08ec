namespace CoreLib
{
    internal sealed class DiskList
    {
        internal static Seldevel.Common.SerializableSettings NavigateCondition(object captionInstance)
        {

            // Throws InvalidCastException on a wrong type; null is returned unchanged.
            return (Seldevel.Common.SerializableSettings)captionInstance;
        }
    }
}
