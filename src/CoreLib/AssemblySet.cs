namespace CoreLib
{
    internal sealed class AssemblySet
    {
        /// <summary>
        /// Throws unless the delegate is exactly this EventHandler type; null passes.
        /// </summary>
        internal static System.EventHandler<Seldevel.PacketGenerator.PacketInformation> NavigateCondition(object captionInstance)
        {

            return (System.EventHandler<Seldevel.PacketGenerator.PacketInformation>)captionInstance;
        }
    }
}
