namespace CoreLib
{
    internal sealed class DomainQueue
    {
        internal static nuint NavigateCondition(Seldevel.PacketGenerator.NetworkInterfaceData[] captionInstance)
        {

            // A null array throws NullReferenceException; an empty array returns 0.
            return (nuint)captionInstance.Length;
        }
    }
}
