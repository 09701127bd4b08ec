namespace CoreLib
{
    internal sealed class DeviceProvider
    {
        /// <summary>
        /// Slots start null; a negative size throws OverflowException; zero gives empty.
        /// </summary>
        internal static ReferenceContext[] NavigateCondition(int captionInstance)
        {

            return new ReferenceContext[captionInstance];
        }
    }
}
