namespace CoreLib
{
    internal sealed class ConnectionDesigner
    {
        /// <summary>
        /// Leaves the nullable status empty, which differs from the enum's zero.
        /// </summary>
        internal static void NavigateCondition(ref Seldevel.Controller.CollectorStatus? captionInstance)
        {

            captionInstance = default;
        }
    }
}
